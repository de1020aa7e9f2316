/*
 * Holds ripper settings in a single lazily created shared instance. The properties are plain
 * auto-properties with no validation.
 */
namespace MusicManager.Classes
{
	class RipperConfiguration
	{
		#region Constructors
		#region Singleton Implementation
		private static volatile RipperConfiguration _instance = null;
		private static readonly object InstanceLockObject = new object();

		public static RipperConfiguration Instance
		{
			get
			{
				// Every read of Instance takes the lock, so concurrent first calls cannot create
				// two separate instances.
				lock (InstanceLockObject)
				{
					if(_instance == null)
					{
						_instance = new RipperConfiguration();
					}
					return _instance;
				}
			}
		}

		private RipperConfiguration()
		{}
		#endregion
		#endregion

		public double MinTrackSize { get; set; }
		
		public bool SmartReplace { get; set; }

		public string LibPath { get; set; }
		
	}
}
