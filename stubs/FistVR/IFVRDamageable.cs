// Stand-in for FistVR.IFVRDamageable (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public interface IFVRDamageable
	{
		void Damage(Damage a0);
	}
}
