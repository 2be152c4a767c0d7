/// <summary>
/// Menu choices for sitting, standing and zooming, with NOTHING (0) meaning no menu.
/// </summary>
public enum InteractiveMenuOption
{
    NOTHING = 0,
    SIT_MENU = 1,
    STAND_UP_MENU = 2,
    ZOOM_IN_MENU = 3,
    ZOOM_OUT_MENU = 4,
    OVER_MENU = 5
}
