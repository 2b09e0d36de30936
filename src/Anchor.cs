/*
 * Component holding one AnchorType value for its game object.
 */
using UnityEngine;

public class Anchor:MonoBehaviour {
	public AnchorType anchor;
	
}
