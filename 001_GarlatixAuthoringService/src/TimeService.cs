/*
 * Pushes the local clock to devices found on the network. ProvideTimeAsync runs on a worker
 * thread: it probes the given addresses three times about a second apart, collects each node
 * reported by NodeFinder into a dictionary keyed by the node's IP text, then sets the system time
 * on every collected node in turn. The fields are recreated on each call and shared with the
 * OnNodeFound handler.
 */
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace Garlatix.AuthoringService
{
    public class TimeService
    {
        private SxftcService _service;
        private Dictionary<string, NodeInfo> _nodeList;

        public Task<bool> ProvideTimeAsync(IEnumerable<string> addressList, CancellationToken token = default)
        {
            return Task.Run(() =>
            {
                _service = new SxftcService();
                _nodeList = new Dictionary<string, NodeInfo>();
                using (var finder = new NodeFinder())
                {
                    finder.NodeFound += OnNodeFound;
                    // Three passes with a one-second wait give late replies time to arrive; an
                    // address that matches a found node's own IP is skipped on later passes, but a
                    // broadcast address never matches and is probed on every pass.
                    for(int i=0;i<3;++i)
                    {
                        foreach(var addr in addressList)
                        {
                            if(!_nodeList.ContainsKey(addr))
                            {
                                finder.FindNode(addr);
                            }
                        }
                        Task.Delay(1000).Wait();
                    }
                    finder.NodeFound -= OnNodeFound;
                }
                foreach(var node in _nodeList.Values)
                {
                    // Nodes are updated one after another, each call waited on, and each gets the
                    // clock value read when its call starts; the task returns true once the loop
                    // ends.
                    _service.SetSysTimeAsync(node.IpAddress.ToString(), DateTime.Now).Wait();
                }
                
                _service = null;
                return true;
            });
        }

        /// <summary>
        /// Ignores results once _service is cleared at the end of a run, and adds each IP only once
        /// however many replies it sends.
        /// </summary>
        private void OnNodeFound(NodeInfo node)
        {
            if(_service == null)
            {
                return;
            }
            string key = node.IpAddress.ToString();
            if(_nodeList.ContainsKey(key))
            {
                return;
            }
            _nodeList.Add(key, node);

        }
    }
}
