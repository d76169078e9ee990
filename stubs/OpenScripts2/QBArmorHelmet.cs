// Stand-in for OpenScripts2.QBArmorHelmet (the library cannot be had here): a wearable physical object; it adds nothing that callers use.
using FistVR;

namespace OpenScripts2
{
	public class QBArmorHelmet : FVRPhysicalObject
	{
	}
}
