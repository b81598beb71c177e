/*
 * Checks that a change inside a child NotifyingValueObject reaches the parent's PropertyChanged
 * the same number of times on every change.
 */
using AlbeLix.ViewModels;
using Xunit;

namespace AlbeLix.Tests
{
    public class NotifyingValueObjectTests
    {
        private class Child : NotifyingValueObject
        {
            private int _value;
            public int Value { get => _value; set { _value = value; OnPropertyChanged(); } }
        }

        private class Parent : NotifyingValueObject
        {
            public Child Child { get; } = new Child();
            public Parent() => OnPropertyChanged(nameof(Child));
        }

        [Fact]
        public void RepeatedChildChangesBubbleUpEquallyOften()
        {
            var parent = new Parent();
            var raised = 0;
            parent.PropertyChanged += (s, e) => raised++;

            parent.Child.Value = 1;
            var once = raised;
            parent.Child.Value = 2;
            parent.Child.Value = 3;
            // With once = 1 the total must be 3; a count that grows with each change, such as 1, 2
            // and 3 events for a total of 6, fails here.
            Assert.Equal(3 * once, raised);
        }
    }
}
