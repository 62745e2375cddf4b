/*
 * Shared mutable static state for a statistics widget's state, position and size, and for a
 * dialog's action and message.
 */
namespace BeldaTec;

public static class Variables
{
    public static string statsWidgetState = "";
    public static double statsWidgetTop = 0;
    public static double statsWidgetLeft = 0;
    public static double statsWidgetWidth = 0;
    public static double statsWidgetHeight = 0;
    public static string dialogAction = "";
    public static string dialogMessage = "";
} // static class Variables
