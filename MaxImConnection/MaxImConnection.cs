namespace MaxImConnection {
    using MaxIm;

    public static class MaxImConnection {

        /// <summary>
        /// Runs once, before first use of any member, so every caller shares one application object
        /// and two separate camera objects.
        /// </summary>
        static MaxImConnection() {
            MaxImApplication = new Application();
            MaxImConnectionAccess = new CCDCamera();
            MaxImMainCameraConnectionAccess = new CCDCamera();

            MaxImApplication.LockApp = true;
        }

        internal static Application MaxImApplication { get; private set; }

        /// <summary>
        /// Public setters let callers replace either camera after construction.
        /// </summary>
        public static CCDCamera MaxImConnectionAccess { get; set; }

        public static CCDCamera MaxImMainCameraConnectionAccess { get; set; }
    }
}
