using System;

namespace DorvoTia.Model.PortableDevice
{
	/// <summary>
	/// Content types of portable device objects that hold other objects.
	/// </summary>
	public static class PortableDeviceGuid
	{
		public static readonly Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
		public static readonly Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
	}
}
