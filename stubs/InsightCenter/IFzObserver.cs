// Stand-in for the InsightCenter SDK's IFzObserver and IFzProvider: what the game implements to hear from the overlay and to describe the player.
using System.Collections.Generic;

namespace InsightCenter
{
    public interface IFzObserver
    {
        void onHide();
        void onOfferHide();
        void onOfferShow();
        void onShow();
        void onUserReward(string currency, int amount);
        void newsCountChange(int newsCount);
        void executeCommand(string command, List<object> arguments);
        void userDataDidReceive(string data);
    }

    public interface IFzProvider
    {
        int getPlayerLevel();
        string getVersion();
        string getSupportId();
        string getSupportExtra();
        void onFunzayLoaded();
    }
}
