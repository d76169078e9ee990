// Stand-in for FistVR.QBArmorHelmet (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

namespace OpenScripts2
{
	public class QBArmorHelmet : FVRPhysicalObject
	{
	}
}
