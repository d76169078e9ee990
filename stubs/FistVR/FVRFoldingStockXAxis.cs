// Stand-in for FistVR.FVRFoldingStockXAxis (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFoldingStockXAxis : FVRInteractiveObject
	{
		public FVRFoldingStockXAxis.StockPos m_curPos;
		public enum StockPos { Closed, Open }
	}
}
