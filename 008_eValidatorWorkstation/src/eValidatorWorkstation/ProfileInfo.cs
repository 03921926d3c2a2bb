/*
 * Holds one profile's name, path and default flag, all set by the constructor and changeable
 * afterwards through the properties.
 */
namespace eValidatorWorkstation
{
	public class ProfileInfo
	{
		private string _name;
		public string Name
		{
			get { return _name; }
			set
			{
				// String != compares contents, so assigning an equal name leaves the field
				// unchanged.
				if (value != _name)
				{
					_name = value;
				}
			}
		}

        private string _path;
        public string Path
        {
            get { return _path; }
            set
            {
                if (value != _path)
                {
                    _path = value;
                }
            }
        }

        public bool IsDefault { get; set; }
        
        
        public ProfileInfo(string name, string path, bool isDefault)
		{
			_name = name;
            _path = path;
            IsDefault = isDefault;
		}

	}
}
