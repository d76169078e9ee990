/*
 * A button that ejects Weapon's magazine when pressed while Weapon is unheld or by a hand other
 * than the one holding it.
 */
using FistVR;
using UnityEngine;

public class ClosedBoltMagRelease : FVRInteractiveObject
{
    public ClosedBoltWeapon Weapon;
    
	protected new void Awake()
	{
		base.Awake();
	}

	public override void SimpleInteraction(FVRViveHand hand)
	{
		if (Weapon != null)
		{
			if (Weapon.m_hand == null || hand != Weapon.m_hand)
			{
				Weapon.EjectMag(false);
			}
		}
		base.SimpleInteraction(hand);
	}
}
