/*
 * Checks the FastDDS WaitSet with guard conditions: wait returns only the conditions that were
 * triggered, and with nothing triggered a zero timeout returns something other than RETCODE_OK.
 */
using FastDDS;
using Xunit;

namespace Tests.FastDDSWrapper
{
    public class WaitSetTests
    {
        [Fact]
        public void WaitReturnsTheTriggeredGuardConditionOnly()
        {
            using (var waitSet = new WaitSet())
            using (var idle = new GuardCondition())
            using (var fired = new GuardCondition())
            {
                waitSet.attach_condition(idle);
                waitSet.attach_condition(fired);
                fired.set_trigger_value(true);

                var active = new ConditionSeq();
                Assert.Equal(fastdds.RETCODE_OK, waitSet.wait(active, fastdds.c_TimeInfinite));
                Assert.Equal(1, active.Count);
                // The single active entry is a guard condition, so casting it to a status
                // condition throws InvalidCastException.
                Assert.Throws<System.InvalidCastException>(() => active[0].to_status_condition());
            }
        }

        [Fact]
        public void WaitTimesOutWhenNothingTriggers()
        {
            using (var waitSet = new WaitSet())
            using (var idle = new GuardCondition())
            {
                waitSet.attach_condition(idle);
                Assert.NotEqual(fastdds.RETCODE_OK, waitSet.wait(new ConditionSeq(), fastdds.c_TimeZero));
            }
        }
    }
}
