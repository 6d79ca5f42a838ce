using System.Threading.Tasks;
using Xunit;

namespace GarreTor.Tests
{
    /// <summary>
    /// Fails a test whose task has not ended within 30 seconds, instead of letting it hang.
    /// </summary>
    public static class Waits
    {
        public static async Task Within30s(Task task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(30000)));
        }

        public static async Task<T> Within30s<T>(Task<T> task)
        {
            await Within30s((Task)task);
            return await task;
        }
    }
}
