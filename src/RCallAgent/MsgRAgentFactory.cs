/*
 * Gives Exchange transport a new MsgRAgent routing agent on each request.
 */
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport;

namespace ZaldeRia.MsgRecall.Agents
{
  public class MsgRAgentFactory : RoutingAgentFactory
  {
    public override RoutingAgent CreateAgent(SmtpServer server)
    {
      // Each call builds a separate instance; none is cached.
      return new MsgRAgent();
    }
  }
}
