using System;

namespace LanviVex.Tests
{
    /// <summary>
    /// Told before and after each test fixture runs
    /// </summary>
    public interface FixtureSpy
    {
        void BeforeFixture(Type fixture);

        void AfterFixture(Type fixture);
    }
}
