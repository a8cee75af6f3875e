using Microsoft.VisualStudio.TestTools.UnitTesting;
using LanviVex.Resource.LifeTime.Common;

namespace LanviVex.Resource.LifeTime.MsTest
{
	/// <summary>
	/// Cleans resources after every
	/// test method has been executed. 
	/// </summary>
	public class TestMethodLifeTime : FrameLifeTime
	{		
		public TestMethodLifeTime()
			: base(typeof(TestMethodAttribute))
		{
		}
	}
}
