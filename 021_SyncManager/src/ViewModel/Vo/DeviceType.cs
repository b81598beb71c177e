/*
 * Device kinds, with NotLoaded as the zero default, apart from NotSet.
 */
namespace SyncManager.ViewModel.Vo {
	#region Using

	#endregion
	public enum DeviceType {
		NotLoaded, NotSet, Iphone, Pc, Network, Drive
	}
}
