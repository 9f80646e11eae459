/*
 * Pins the numeric values of TaskSpec's EachTask, BusCycleTask and UserDefTask members to 0, 1 and
 * 2.
 */
using _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using Xunit;

namespace ElreVia.Tests
{
	public class DeviceDescriptionTests
	{
		[Fact]
		public void TaskSpecKeepsItsFixedValues()
		{
			Assert.Equal(0, (int)TaskSpec.EachTask);
			Assert.Equal(1, (int)TaskSpec.BusCycleTask);
			Assert.Equal(2, (int)TaskSpec.UserDefTask);
		}
	}
}
