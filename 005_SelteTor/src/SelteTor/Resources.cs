namespace SelteTor.My.Resources
{
    /// <summary>
    /// The resources class a VB project generates in its My.Resources namespace; the code reads no
    /// resource from it.
    /// </summary>
    internal static class Resources
    {
    }
}
