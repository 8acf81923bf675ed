/*
 * Declares three direction values: Both, Acceleration and Deceleration.
 */
namespace BveTool
{
    public enum Direction
    {
        Both,
        Acceleration,
        Deceleration,
    }
}
