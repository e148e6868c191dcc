namespace ManagedSetupSupport.Standard
{
    /// <summary>
    /// A managed copy of the values of the engine's IStandardError, read on the worker thread so
    /// the UI thread never touches the engine's object.
    /// </summary>
    public class ManagedStandardErrorData
    {
        public ManagedStandardErrorData(int errorTypeId, int hresult, string string1, string string2, string string3)
        {
            ErrorTypeId = errorTypeId;
            Hresult = hresult;
            String1 = string1;
            String2 = string2;
            String3 = string3;
        }

        public int ErrorTypeId { get; private set; }
        public int Hresult { get; private set; }
        public string String1 { get; private set; }
        public string String2 { get; private set; }
        public string String3 { get; private set; }
    }
}
