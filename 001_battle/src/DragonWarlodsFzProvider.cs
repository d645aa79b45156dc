/*
 * Answers the overlay SDK's queries for player level, build version and support identity from game
 * state. On load it registers the sibling observer and disallows notifications and pushes while in
 * the tutorial.
 */
using UnityEngine;
using InsightCenter;

public class DragonWarlodsFzProvider: MonoBehaviour, InsightCenter.IFzProvider
{
    [HideInInspector]
    public bool funzayIsLoaded;
    public int getPlayerLevel()
    {
        return models.user.UserModel.Instance.progress.level;
    }
    public string getVersion()
    {
        return CurrentBundleVersion.bundleVersion; 
    }
    public string getSupportId()
    {
		// A null or empty user name falls back to the server token.
		if(string.IsNullOrEmpty(models.user.UserModel.Instance.name)) {
			return Server.token;
		} else {
	        return models.user.UserModel.Instance.name;
		}
    }
    public string getSupportExtra()
    {
        return null;
    }
    public void onFunzayLoaded()
    {
        funzayIsLoaded = true;
        // The observer must sit on this same GameObject for GetComponent to find it.
        DragonWarlodsFzObserver instance = GetComponent<DragonWarlodsFzObserver>();
        Funzay.AddObserver(instance);
		bool isTutorial = PlayerTownStructure.IsTutorial;
        Funzay.SetNotificationsAllowed(!isTutorial);
        Funzay.SetPushesAllowed(!isTutorial);
    }
    private void Awake()
    {
        funzayIsLoaded = false;
    }
}
