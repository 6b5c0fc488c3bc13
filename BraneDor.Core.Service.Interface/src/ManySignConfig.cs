/*
 * Carries batch-signing settings: document paths, result folders, a move flag and a thread count.
 */
namespace BraneDor.Core.Service.Interface
{
    public class ManySignConfig
    {
        public ManySignConfig()
        {
            // The thread count defaults to one unless the caller sets another value.
            ThreadCount = 1;
        }
        public string PathError { get; set; }
        public string PathOk { get; set; }
        public System.Collections.Generic.List<string> ListDocumets { get; set; }
        public bool IsNeedMove { get; set; }
        public int ThreadCount { get; set; }
    }
}
