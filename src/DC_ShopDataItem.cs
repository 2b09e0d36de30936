/*
 * Declares a serializable class that has no fields or members.
 */
using System;

[Serializable]
public class DC_ShopDataItem
{
    
}
