/*
 * Holds the label a rating badge writes its value into.
 */
using UnityEngine;

public class UIPartyLabel : MonoBehaviour
{
    public UILabel label;
}
