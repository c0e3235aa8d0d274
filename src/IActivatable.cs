/// <summary>
/// Declares a paired Activate and Deactivate contract; both methods take no arguments and return
/// nothing.
/// </summary>
public interface IActivatable
{
    void Activate();
    void Deactivate();
}
