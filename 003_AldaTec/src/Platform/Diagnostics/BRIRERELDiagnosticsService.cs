namespace AldaTec.Platform.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Provides a custom SharePoint diagnostics service.
    /// </summary>
    [System.Runtime.InteropServices.Guid("885216D3-0F21-46E1-840D-A32A718D0ADB")]
    public class BRIRERELDiagnosticsService : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// This name is used both to register the area and to look up categories in the indexer, so
        /// the two must stay equal.
        /// </summary>
        private const string DiagnosticsAreaName = "SharePoint Products";

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDiagnosticsService"/> class.
        /// </summary>
        public BRIRERELDiagnosticsService()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDiagnosticsService"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="farm">The farm.</param>
        public BRIRERELDiagnosticsService(string name, SPFarm farm)
            : base(name, farm)
        {
        }

        /// <summary>
        /// Gets the BRIREREL diagnostics service on the current server.
        /// </summary>
        internal static BRIRERELDiagnosticsService Local
        {
            get
            {
                return SPDiagnosticsServiceBase.GetLocal<BRIRERELDiagnosticsService>();
            }
        }

        /// <summary>
        /// Registers the service in the farm, unless it is registered already, so that
        /// <see cref="Local"/> finds it.
        /// </summary>
        /// <param name="farm">The farm.</param>
        internal static void Register(SPFarm farm)
        {
            if (farm != null && farm.Services.GetValue<BRIRERELDiagnosticsService>() == null)
            {
                new BRIRERELDiagnosticsService("BRIRERELDiagnosticsService", farm).Update();
            }
        }

        /// <summary>
        /// Provides the diagnostics areas for this instance.
        /// </summary>
        /// <returns>Collection of <see cref="SPDiagnosticsArea"/></returns>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsCategory> categories = new List<SPDiagnosticsCategory>();
            // There is one category per enum member, and its id is the member's numeric value. The
            // cast through int assumes the enum is int-based and has no negative values.
            foreach (string name in Enum.GetNames(typeof(BRIRERELDiagnosticsCategory)))
            {
                uint categoryId = (uint)(int)Enum.Parse(typeof(BRIRERELDiagnosticsCategory), name);
                categories.Add(
                    new SPDiagnosticsCategory(
                        name,
                        TraceSeverity.Medium,
                        EventSeverity.Error,
                        0,
                        categoryId));
            }

            yield return
                new SPDiagnosticsArea(DiagnosticsAreaName, categories);
        }

        /// <summary>
        /// Gets the <see cref="Microsoft.SharePoint.Administration.SPDiagnosticsCategory"/> for the specified BRIREREL category.
        /// </summary>
        internal SPDiagnosticsCategory this[BRIRERELDiagnosticsCategory category]
        {
            get
            {
                // Lookup is by the enum member's name, which matches the name registered in
                // ProvideAreas.
                return this.Areas[DiagnosticsAreaName].Categories[category.ToString()];
            }
        }
    }
}
