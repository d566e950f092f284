/// <summary>
/// Unsafe callback taking one untyped pointer, pServerInfo, returning nothing.
/// </summary>
public unsafe delegate void Server_Found_Delegate(void* pServerInfo);
