// Stand-in for Unity Gaming Services' Relay (Unity.Services.Relay): allocations live in memory in this
// process, so a join code made here is found here; an unknown code fails as the service does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay {
    public enum RelayExceptionReason { Unknown, AllocationNotFound, JoinCodeNotFound }

    public class RelayServiceException : Exception {
        public RelayExceptionReason Reason { get; }

        public RelayServiceException(RelayExceptionReason reason, string message) : base(message) { Reason = reason; }
    }

    public sealed class RelayService {
        public static RelayService Instance { get; } = new RelayService();

        readonly Dictionary<Guid, Allocation> allocations = new Dictionary<Guid, Allocation>();
        readonly Dictionary<string, Allocation> byJoinCode = new Dictionary<string, Allocation>();
        readonly Dictionary<Guid, string> joinCodes = new Dictionary<Guid, string>();

        /// <summary>
        /// maxConnections is ignored, so any count is accepted and nothing limits how many players
        /// join by the code; the service rejects counts outside its range.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null) {
            ulong n = ServiceIds.Next();
            var allocation = new Allocation {
                AllocationId = Guid(n),
                ConnectionData = ServiceIds.Bytes(n, 16),
                Key = ServiceIds.Bytes(~n, 64),
                ServerEndpoints = Endpoints(),
                Region = region ?? "local"
            };
            allocations.Add(allocation.AllocationId, allocation);
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId) {
            if (!allocations.ContainsKey(allocationId))
                return Task.FromException<string>(new RelayServiceException(RelayExceptionReason.AllocationNotFound, "allocation not found"));
            if (!joinCodes.TryGetValue(allocationId, out var code)) {
                code = ServiceIds.Code(ServiceIds.Next(), 6);
                joinCodes.Add(allocationId, code);
                byJoinCode.Add(code, allocations[allocationId]);
            }
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode) {
            if (joinCode == null || !byJoinCode.TryGetValue(joinCode.ToUpperInvariant(), out var host))
                return Task.FromException<JoinAllocation>(new RelayServiceException(RelayExceptionReason.JoinCodeNotFound, "join code not found"));
            ulong n = ServiceIds.Next();
            return Task.FromResult(new JoinAllocation {
                AllocationId = Guid(n),
                ConnectionData = ServiceIds.Bytes(n, 16),
                HostConnectionData = host.ConnectionData,
                Key = host.Key,
                ServerEndpoints = Endpoints(),
                Region = host.Region
            });
        }

        static Guid Guid(ulong n) => new Guid(ServiceIds.Bytes(n ^ 0x5DEECE66DUL, 16));

        /// <summary>
        /// Only udp and dtls endpoints, both local on one port, where the service also lists ws and
        /// wss; a RelayServerData asked for ws or wss therefore throws here.
        /// </summary>
        static List<RelayServerEndpoint> Endpoints() => new List<RelayServerEndpoint> {
            new RelayServerEndpoint { ConnectionType = "udp", Host = "127.0.0.1", Port = 7777, Secure = false },
            new RelayServerEndpoint { ConnectionType = "dtls", Host = "127.0.0.1", Port = 7777, Secure = true }
        };
    }
}

namespace Unity.Services.Relay.Models {
    public class RelayServerEndpoint {
        public string ConnectionType { get; internal set; }
        public string Host { get; internal set; }
        public int Port { get; internal set; }
        public bool Secure { get; internal set; }
    }

    public class Allocation {
        public Guid AllocationId { get; internal set; }
        public byte[] AllocationIdBytes => AllocationId.ToByteArray();
        public byte[] ConnectionData { get; internal set; }
        public byte[] Key { get; internal set; }
        public List<RelayServerEndpoint> ServerEndpoints { get; internal set; }
        public string Region { get; internal set; }
    }

    public class JoinAllocation : Allocation {
        public byte[] HostConnectionData { get; internal set; }
    }
}
