using System;
using System.IO;
using models.user;

/// <summary>
/// Downloads the content. It arrives encrypted and is stored as it came; ContentModel decrypts it
/// when it loads the file.
/// </summary>
public class UpdateContentCommand : CommandBase<ContentEncryptedResult>
{
	public UpdateContentCommand()
	{
	}

	protected override string GetPath()
	{
		return "/content";
	}

	protected override void OnSuccess(ContentEncryptedResult result, Action callback)
	{
		File.WriteAllText(ContentModel.contentPath, result.content);
		ContentModel.Load();
		ContentModel.contentVersion = result.contentVersion;
		if (null != ProjectSettingsSceneLoader.thisStatic)
			ProjectSettingsSceneLoader.thisStatic.updateContentValue = 1f;
		callback();
	}
}
