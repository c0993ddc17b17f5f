using Xunit;

namespace TalvoNo.Tests
{
    public class Smoke
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal(TalvoNo.Utility.ApplicationType.Editor, (TalvoNo.Utility.ApplicationType)1);
        }
    }
}
