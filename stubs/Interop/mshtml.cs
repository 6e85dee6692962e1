// A stand-in for Internet Explorer's mshtml type library: only the members that the RefGrabIt BHO uses.
namespace mshtml
{
    public interface IHTMLWindow2
    {
        object execScript(string code, string language);
    }

    public interface DispHTMLDocument
    {
        IHTMLWindow2 parentWindow { get; }

        bool hasFocus();
    }

    public interface HTMLDocument : DispHTMLDocument
    {
    }
}
