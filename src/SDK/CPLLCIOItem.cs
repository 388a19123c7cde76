namespace SOLNOTEC.SDK
{
    public enum CPLLCIOKind
    {
        Step,
        Text,
        Password,
        Number,
        Boolean,
        Link
    }

    /// <summary>
    /// One entry of a configuration definition (Args.Definition.Items) as the host shows it: a
    /// step, or an item of the step named by Step. Default is the value used until the host
    /// applies one.
    /// </summary>
    public class CPLLCIOItem
    {
        public string Id;
        public string Step;
        public CPLLCIOKind Kind;
        public string Label;
        public string Description;
        public object Default;

        public override string ToString()
        {
            return string.Format("{0}:{1}/{2}={3}", Kind, Step, Id, Default);
        }
    }
}
