using TalvoNo.Preview;
using Xunit;

namespace TalvoNo.Tests
{
    public class PreviewTypeTests
    {
        /// <summary>
        /// Each detail type the launcher passes gives its preview type; any other name gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("SimpleClip", "SimpleClip")]
        [InlineData("SimplePage", "SimplePage")]
        [InlineData("DirectPrint", "DirectPrint")]
        [InlineData("Update", "Update")]
        [InlineData("simpleclip", "Unknown")]
        public void ParseGivesTheTypeOfTheName(string name, string expected)
        {
            Assert.Equal(expected, PreviewType.Parse(name).Name);
        }
    }
}
