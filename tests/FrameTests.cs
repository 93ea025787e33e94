using Xunit;
public class FrameTests
{
    [Fact]
    public void Builds() { Assert.Equal(3, Volumes.Filled(1, 1, 3, (short)1).Length); }
}
