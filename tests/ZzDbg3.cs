using FistVR; using MeltaLia; using StandIn; using UnityEngine; using Xunit;
public class ZzDbg3 {
	[Fact] public void Dbg() {
		Host.Reset();
		var m = typeof(FlamesTests).GetMethod("HoldPepperSpray", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static);
		var s = (PepperSpray)m.Invoke(null, new object[0]);
		var fp = typeof(PepperSpray).GetField("m_rattlePos", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
		var fv = typeof(PepperSpray).GetField("m_rattleVel", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
		var fs = typeof(PepperSpray).GetField("m_israttleSide", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
		var o = new System.Collections.Generic.List<string>();
		for (int i=0;i<20;i++){ Host.Step(); o.Add(fp.GetValue(s)+" "+fv.GetValue(s)+" "+fs.GetValue(s)+" "+s.RootRigidbody.velocity);}
		System.IO.File.WriteAllLines("/tmp/dbg3/out.txt", o);
	}
}
