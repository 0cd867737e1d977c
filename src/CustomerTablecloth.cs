/*
 * Network behaviour with no members beyond NetworkBehaviour's own.
 */
using Unity.Netcode;

public class CustomerTablecloth : NetworkBehaviour { }
