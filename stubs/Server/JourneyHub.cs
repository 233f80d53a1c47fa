// Stand-in for the onboarding SignalR hub: each connection joins its candidate's group (from the access token, else the seeded
// candidate) and hears the task status changes the Web API makes: TaskStatusChanged(long taskId, string status).
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace VirtualTracker.Server
{
    public class JourneyHub : Hub
    {
        private readonly DataStore store;
        private readonly TokenService tokens;

        public JourneyHub(DataStore store, TokenService tokens)
        {
            this.store = store;
            this.tokens = tokens;
        }

        public override async Task OnConnectedAsync()
        {
            var (ok, payload) = tokens.FromRequest(Context.GetHttpContext().Request);
            if (!ok)
            {
                Context.Abort();
                return;
            }
            string candidateNumber;
            lock (store.Sync)
            {
                candidateNumber = payload != null ? (string)payload["candidate_number"] : store.CandidateNumber;
            }
            await Groups.AddToGroupAsync(Context.ConnectionId, candidateNumber);
            await base.OnConnectedAsync();
        }
    }
}
