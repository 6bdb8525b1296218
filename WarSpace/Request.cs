/*
 * Carries one server request's parameters and operation code and, once Complete runs, the reply's
 * success flag, return code and data, then raises OnComplete.
 */
using System;
using System.Collections.Generic;

public class Request
{
	public static Request current;
	
	public Dictionary<string, object> Parameters;
	public Dictionary<string, object> Response;
	public bool successful;
	public int ReturnCode;
	public object Tag;
	public Interop.OperationCodes OperationCode;
	
	public event Action OnComplete;
	
	public Request( Dictionary<string, object> parameters, Interop.OperationCodes operationCode )
	{
		Parameters		= parameters;
		OperationCode	= operationCode;
	}
	
	// Called by Interop on the main thread when the server's reply arrives
	internal void Complete( bool ok, int returnCode, Dictionary<string, object> response )
	{
		successful	= ok;
		ReturnCode	= returnCode;
		Response	= response;
		
		// current names this request only while its OnComplete handlers run, and the finally block
		// clears it even if a handler throws.
		current = this;
		try
		{
			if( OnComplete != null )
				OnComplete();
		}
		finally
		{
			current = null;
		}
	}
}
