using Alvetro.Utils;
using Xunit;

namespace Tests.MGeometry
{
    public class ExtensionsTests
    {
        enum Sample
        {
            [Extensions.FriendlyName("Top Of Pipe")] TopOfPipe,
            Plain,
        }

        [Fact]
        public void FriendlyName_UsesAttributeElseIdentifier()
        {
            Assert.Equal("Top Of Pipe", Sample.TopOfPipe.FriendlyName());
            Assert.Equal("Plain", Sample.Plain.FriendlyName());
        }
    }
}
