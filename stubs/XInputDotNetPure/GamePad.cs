// Stand-in for XInputDotNetPure, the game pad library: there is no pad here, so it keeps the vibration last set.
namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }

    public static class GamePad
    {
        public static float leftMotor, rightMotor;
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            GamePad.leftMotor = leftMotor;
            GamePad.rightMotor = rightMotor;
        }
    }
}
