using System.Reflection;

namespace LanviVex.Tests
{
    /// <summary>
    /// Told before and after each test method runs
    /// </summary>
    public interface UnitTestSpy
    {
        void BeforeTest(MethodInfo meth);

        void AfterTest(MethodInfo meth);
    }
}
