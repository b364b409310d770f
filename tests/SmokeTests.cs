using UnityEngine;
using Xunit;

public class SmokeTests {
	[Fact]
	public void Frames() { Host.Reset(null); Host.Frames(2); Assert.Equal(2, Time.frameCount); }
}
