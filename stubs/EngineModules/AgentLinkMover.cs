// Stand-in for the asset-store script AgentLinkMover (moves a NavMeshAgent across off-mesh links): there
// are no off-mesh links here, so it only has its enabled switch.
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public partial class AgentLinkMover : MonoBehaviour { }
