/*
 * Integer tags for kinds of serialized data, from characters to items, bars and messages; all
 * values are distinct and 2 is unassigned.
 */
using UnityEngine;
using System;

public class SerializedIDs {
	public const int Char					= 0;
	public const int CharPositionRotationAndTime			= 1;
	public const int CharAppearance			= 3;
	public const int CharPlayerData			= 4;
	public const int CharHeadText			= 5;
	public const int CharDamageBar			= 6;
	public const int Item					= 7;
	public const int BarXP					= 8;
	public const int BarDamage				= 9;
	public const int Message				= 10;
}
