/*
 * Exercises an ElementCollection of a small Setting element: parent links, the OnAfterAdd event,
 * lookup by ElementId, the dirty flag, visiting through Accept, removal, and freezing, after which
 * both the collection and its elements refuse changes with FrozenElementException.
 */
using System;
using System.Collections.Generic;
using AldaTec.Collections.Generic;
using AldaTec.ComponentModel;
using Xunit;

namespace AldaTec.Tests.Common
{
    public class ComponentModelTests
    {
        public class Setting : Element
        {
            private string value;

            public string Value
            {
                get { return this.value; }
                // FailIfFrozen runs before the assignment, so a frozen setting throws and keeps
                // its old value.
                set { this.FailIfFrozen(); this.value = value; }
            }

            /// <summary>
            /// The visitor is ignored and the context is cast to List&lt;string&gt;, which is why
            /// the test can pass a null visitor.
            /// </summary>
            public override void Accept(IElementVisitor visitor, object context)
            {
                ((List<string>)context).Add(this.value);
            }
        }

        public class SettingCollection : ElementCollection<Setting>
        {
        }

        [Fact]
        public void ElementCollectionTracksParentsEventsVisitsAndFreezes()
        {
            var settings = new SettingCollection();
            var added = new List<string>();
            settings.OnAfterAdd += (sender, e) => added.Add(e.Item.Value);
            var first = new Setting { Value = "one" };
            var second = new Setting { Value = "two" };
            settings.Add(first);
            settings.Add(second);

            Assert.Equal(new[] { "one", "two" }, added);
            Assert.Same(settings, first.ParentElement);
            // The collection's indexer looks an element up by its ElementId.
            Assert.Same(second, settings[second.ElementId]);
            Assert.True(settings.IsDirty);

            var visited = new List<string>();
            settings.Accept(null, visited);
            Assert.Equal(new[] { "one", "two" }, visited);

            Assert.True(settings.Remove(first.ElementId));
            // Removing by ElementId returns true and clears the element's ParentElement.
            Assert.Null(first.ParentElement);

            settings.Freeze();
            // Freezing the collection also froze the element it holds.
            Assert.True(second.IsFrozen);
            Assert.Throws<FrozenElementException>(() => settings.Add(new Setting()));
            Assert.Throws<FrozenElementException>(() => second.Value = "changed");
        }
    }
}
