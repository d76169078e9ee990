// Stand-in for FistVR.PowerupType (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public enum PowerupType { InfiniteAmmo, Invisibility, Regen }
}
