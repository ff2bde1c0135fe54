namespace NativeUtilities
{
    public class Module1
    {
        // Raised to 1 to abort an infrared key learning in progress.
        public static int abortIndicator;
    }
}
