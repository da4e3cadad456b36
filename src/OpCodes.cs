/*
 * Short op codes that GameServer's message handler switches on; those used as case labels must
 * stay distinct, since duplicate labels do not compile.
 */
using UnityEngine;

public class OpCodes {
	public const short CharacterAdd					= 0;
	public const short CharacterRename				= 1;
	public const short CharacterDelete				= 2;
	public const short IAPRequest					= 600;
	public const short IAPConfirm					= 601;
	public const short IAPVerify					= 602;
	public const short BuyCurrency					= 100;
}
