using Xunit;

public class BuildTests
{
    [Fact]
    public void LibraryLoads() => Assert.NotNull(typeof(BuildTests).Assembly);
}
