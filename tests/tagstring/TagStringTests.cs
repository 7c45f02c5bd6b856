using com.syrorel.tagstring;
using Xunit;

namespace tests.tagstring {
	public class TagStringTests {
		[Fact]
		public void LoadReadsTags() {
			var ts = TagString.Load("<info>hello");
			Assert.NotNull(ts);
		}
	}
}
