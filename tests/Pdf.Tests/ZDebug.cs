namespace Enterprise.Tests
{
    public static class ZDebug
    {
        static ZDebug() { }
        public static void On()
        {
            var props = new System.Collections.Specialized.NameValueCollection();
            props["level"] = "All"; props["showDateTime"] = "false";
            Common.Logging.LogManager.Adapter = new Common.Logging.Simple.ConsoleOutLoggerFactoryAdapter(props);
            var w = new System.IO.StreamWriter("/tmp/pdfdbg/log.txt", true) { AutoFlush = true };
            System.Console.SetOut(w);
        }
    }
}
