/*
 * Holds the shared tool configuration; init must run before anything reads mConfig.
 */
using RSG.Base.Configuration;

namespace MotionBuilderBatcher
{
    public class config
    {
        public static IConfig mConfig;
        public static void init()
        {
            mConfig = ConfigFactory.CreateConfig();
        }
    }
}
