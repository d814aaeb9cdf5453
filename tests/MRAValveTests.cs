/*
 * Checks that a new MRA valve is connected, switches on and off, accepts split factor 10 and
 * rejects 0, and refuses switching after disconnect.
 */
using DorraRia;
using Xunit;

public class MRAValveTests
{
	[Fact]
	public void ValveSwitchesWhileConnectedOnly()
	{
		using var valve = new MRAValve();
		Assert.True(valve.isConnected());
		Assert.True(valve.getCOMPort() > 0);
		Assert.True(valve.turnOn());
		Assert.True(valve.setSplitFactor(10));
		Assert.False(valve.setSplitFactor(0));
		Assert.True(valve.turnOff());
		valve.disconnect();
		Assert.False(valve.isConnected());
		Assert.False(valve.turnOn());
	}
}
