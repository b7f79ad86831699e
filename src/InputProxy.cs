/*
 * Owns a list of claimed touch locations. GlobalInputProxy updates these shared Location objects
 * in place, so owners always read the current position and phase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class InputProxy {
	public class Location {
		public Vector2 position;
		public int id;
		public TouchPhase phase;

		public Vector2 uiPosition {
			get {
				// Touch y starts at the screen bottom and GUI y at the top, hence the flip.
				return new Vector2(position.x, Screen.height - position.y);
			}
		}
	}

	public List<Location> Claimed = new List<Location>();

	public void Claim(Location l){
		GlobalInputProxy.Claim (l, this);
		Claimed.Add (l);
	}

	public static bool RectCheck(Location l, Rect r, float padding = 0){
		// With padding 20 on a retina screen, the rect grows by 30 on every side.
		padding *= Init.retinaMultiplier;
		r.x -= padding;
		r.y -= padding;
		r.width += padding * 2;
		r.height += padding * 2;
		return r.Contains(l.uiPosition);
	}

	//probably not the most efficent use of LINQ
	public IEnumerable<Location> ClaimedActive { get { return Claimed.Where(x => x.phase != TouchPhase.Ended && x.phase != TouchPhase.Canceled); } }
}
