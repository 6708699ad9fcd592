// Stand-in for SharePoint Server 2013: a timer job definition, stored under a service or web application.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A timer job: the timer service calls Execute when its Schedule says it is due.</summary>
    public class SPJobDefinition : SPPersistedObject
    {
        [Persisted]
        private string title;

        [Persisted]
        private string description;

        [Persisted]
        private SPSchedule schedule;

        [Persisted]
        private SPJobLockType lockType;

        [Persisted]
        private Guid serverId;

        [Persisted]
        private DateTime lastRunTime;

        [Persisted]
        private DateTime scheduledTime;

        [Persisted]
        private bool isDisabled;

        [Persisted]
        private bool runNow;

        public SPJobDefinition()
        {
        }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
            : base(name, service)
        {
            this.serverId = server == null ? Guid.Empty : server.Id;
            this.lockType = lockType;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : base(name, webApplication)
        {
            this.serverId = server == null ? Guid.Empty : server.Id;
            this.lockType = lockType;
        }

        public string Title
        {
            get { return string.IsNullOrEmpty(this.title) ? this.Name : this.title; }
            set { this.title = value; }
        }

        public override string DisplayName
        {
            get { return this.Title; }
        }

        public virtual string Description
        {
            get { return this.description ?? string.Empty; }
            set { this.description = value; }
        }

        public SPSchedule Schedule
        {
            get { return this.schedule; }
            set { this.schedule = value; }
        }

        public SPJobLockType LockType
        {
            get { return this.lockType; }
        }

        public bool IsDisabled
        {
            get { return this.isDisabled; }
            set { this.isDisabled = value; }
        }

        public SPServer Server
        {
            get { return this.serverId == Guid.Empty ? null : SPFarm.Local.Servers[this.serverId]; }
        }

        public SPWebApplication WebApplication
        {
            get { return this.Parent as SPWebApplication; }
        }

        public SPService Service
        {
            get
            {
                SPPersistedObject parent = this.Parent;
                SPWebApplication application = parent as SPWebApplication;
                return application != null ? application.WebService : parent as SPService;
            }
        }

        /// <summary>The job's work; the timer service calls it when the job is due.</summary>
        public virtual void Execute(Guid targetInstanceId)
        {
        }

        public override void Update()
        {
            if (this.scheduledTime == DateTime.MinValue)
            {
                this.scheduledTime = DateTime.Now;
            }

            base.Update();
        }

        /// <summary>Asks the timer service to run the job at its next pass.</summary>
        public void RunNow()
        {
            this.runNow = true;
            this.Update();
        }

        /// <summary>Whether the job is due at <paramref name="now"/> (local time).</summary>
        internal bool IsDue(DateTime now)
        {
            if (this.runNow)
            {
                return true;
            }

            if (this.schedule == null)
            {
                return false;
            }

            // A job that never ran is due at its schedule's first occurrence after it was scheduled (a one-time job at its time).
            DateTime datum = this.lastRunTime != DateTime.MinValue ? this.lastRunTime : this.schedule is SPOneTimeSchedule ? DateTime.MinValue : this.scheduledTime;
            return this.schedule.NextOccurrence(datum) <= now;
        }

        /// <summary>Runs the job as the timer service does and records the run; a one-time job is deleted after it ran.</summary>
        internal void RunAsTimer(DateTime now)
        {
            try
            {
                this.Execute(Guid.Empty);
            }
            finally
            {
                SPJobDefinition stored = SPFarm.Local.GetObject(this.Id) as SPJobDefinition;
                if (stored != null)
                {
                    if (stored.schedule is SPOneTimeSchedule && !this.runNow)
                    {
                        stored.Delete();
                    }
                    else
                    {
                        stored.lastRunTime = now;
                        stored.runNow = false;
                        stored.Update(true);
                    }
                }
            }
        }
    }
}
