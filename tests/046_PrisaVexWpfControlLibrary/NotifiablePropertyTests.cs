using System.Collections.Generic;
using PrisaVex.WpfControlLibrary.Utilities;
using Xunit;

namespace Tests.PrisaVexWpfControlLibrary
{
    public class NotifiablePropertyTests
    {
        [Fact]
        public void Property_NotifiesItsBindingOnlyWhenTheValueChanges()
        {
            // As the joystick setup panel uses it: a status text bound as ConnectionStatusString.Property.
            var status = new NotifiableProperty<string>();
            var changed = new List<string>();
            status.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            status.Property = "Connected";
            status.Property = "Connected";
            status.Property = "Not connected";

            Assert.Equal(new[] { "Property", "Property" }, changed);
            Assert.Equal("Not connected", status.Property);
        }
    }
}
