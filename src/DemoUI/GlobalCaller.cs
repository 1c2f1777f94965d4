/*
 * Holds static shared instances of the API caller, loaded configuration and language, created once
 * when the type initializes.
 */
namespace DemoUI
{
    public class GlobalCaller
    {
        public static DsApiCaller g_apiCaller = new DsApiCaller();
        public static LoadingConfig g_config = new LoadingConfig();
        public static Language g_language = new Language();
        public GlobalCaller()
        {
        }
    }
}
