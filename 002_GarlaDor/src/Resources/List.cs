// One entry of TextInputView's selection list.
namespace GarlaDor.Resources
{
    public class List
    {
        public string listText { get; set; }
    }
}
