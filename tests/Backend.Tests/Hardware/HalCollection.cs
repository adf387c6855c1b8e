using System;
using Xunit;

namespace Backend.Tests.Hardware
{
    /// <summary>The jobs of 001 and 003 share the process's simulated HAL machine, so they run one at a time.</summary>
    [CollectionDefinition("HAL")]
    public class HalCollection
    {
    }

    /// <summary>A test that opens windows; skipped when there is no X display (run under xvfb-run).</summary>
    public sealed class WindowFactAttribute : FactAttribute
    {
        public WindowFactAttribute()
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
                Skip = "needs an X display";
        }
    }
}
