using FistVR; using MeltaLia; using StandIn; using UnityEngine; using Xunit;
public class ZzDbg3 {
	[Fact] public void Dbg() {
		Host.Reset();
		var m = typeof(FlamesTests).GetMethod("HoldFlare", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static);
		var flare = (FlareBody)m.Invoke(null, new object[]{1,1,false});
		flare.EnableDebug = true;
		Host.Lines.Add("---- made");
		Player.Right.transform.position = flare.StrikeArea.transform.position + new Vector3(0.2f, 0f, 0f);
		Host.Step();
		Host.Lines.Add("---- moved");
		Player.Left.transform.position += new Vector3(0f, 0.24f, 0f);
		Host.Step(3);
		System.IO.File.WriteAllLines("/tmp/dbg3/out.txt", Host.Lines);
	}
}
