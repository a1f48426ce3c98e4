namespace GarlaDor.Resources
{
    /// <summary>
    /// One entry of TextInputView's selection list.
    /// </summary>
    public class List
    {
        public string listText { get; set; }
    }
}
