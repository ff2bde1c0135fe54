// Stand-in for the PVR host's older skin helper; plug-ins only name it as a type.
namespace GBPVR.Public {
	public class SkinHelper {
	}
}
