/*
 * Names the four stages a UI element goes through while showing and hiding.
 */
namespace UI
{
    public enum UIState
    {
        Showing,
        Shown,
        Hiding,
        Hided
    }
}
