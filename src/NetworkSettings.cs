/*
 * Serializable bag of network tuning values whose constructor supplies the defaults: chunk size
 * and NPC range, client flush and input send rates, and server queue processing values. The client
 * input send rate and the server character-update value share the same default, 0.075.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class NetworkSettings
{
	public int MaxChunkSize;
	public float GlobalNPCRange;
	public float ClientMovementCacheFlush;
	public float ClientInputSendRate;
	public float ServerCharUpdateQueueProcess;
	public float ServerItemQueueProcess;
	public float ServerMessageQueueProcess;
	public float ServerBarXPQueueProcess;
	public float ServerBarDamageQueueProcess;
	public List<string> AdminDeviceIDs;

	public NetworkSettings ()
	{
		//GENERIC
		MaxChunkSize = 1200;

		//CLIENT
		GlobalNPCRange = 125f;
		ClientMovementCacheFlush = 1;
		ClientInputSendRate = 0.075f;

		//SERVER
		ServerCharUpdateQueueProcess = 0.075f;
		ServerItemQueueProcess = 0.25f;
		ServerMessageQueueProcess = 0.1f;
		ServerBarXPQueueProcess = 10f;
		ServerBarDamageQueueProcess = 0.2f;
		AdminDeviceIDs = new List<string>{"YOUR_ADMIN_DEVICE_ID"};
	}
}
