using System;
using System.Threading;

namespace Tests
{
    static class Wait
    {
        /// <summary>
        /// Polls the condition for up to five seconds and tells whether it came true.
        /// </summary>
        public static bool For(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
