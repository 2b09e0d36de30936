/*
 * Shop component holding page keys for disks, colors and vinyls, with empty Start and Update.
 */
using UnityEngine;

using CyroNor;

namespace CyroNor.TunerLife
{
	public class VisualShop : ServerEventQueueMonoBehaviour
	{
		protected const string PAGE_DISKS = "disk";
		protected const string PAGE_COLORS = "Color";
		protected const string PAGE_VINYLS = "vinyl";

		void Start()
		{
		}

		void Update()
		{
		}
	}
}
