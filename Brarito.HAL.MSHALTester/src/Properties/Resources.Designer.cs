namespace Brarito.HAL.MSHALTester.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Brarito.HAL.MSHALTester.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The rotation test HAL program.
        /// </summary>
        internal static byte[] RotationTest
        {
            get { return (byte[])ResourceManager.GetObject("RotationTest"); }
        }
    }
}
