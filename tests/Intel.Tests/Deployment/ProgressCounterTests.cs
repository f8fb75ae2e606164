/*
 * Traces ProgressCounter over three tasks. 30% of the first task gives 30/3 = 10, and one finished
 * task gives 33. Then (100 + 50)/3 = 50, and two finished tasks give 66, so the shares are
 * truncated rather than rounded.
 */
using Intel.Deployment.Bootstrapper.Models;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class ProgressCounterTests
    {
        [Fact]
        public void Progress_combines_finished_tasks_and_the_current_one()
        {
            var counter = new ProgressCounter(3);
            var reported = new List<int>();
            counter.ProgressChanged += reported.Add;

            counter.SetTaskProgress(30);
            counter.TaskCompleted();
            counter.SetTaskProgress(50);
            counter.TaskCompleted();
            counter.TaskCompleted();

            Assert.Equal(new[] { 10, 33, 50, 66, 100 }, reported);
            Assert.Equal(100, counter.OverallProgress);
        }
    }
}
