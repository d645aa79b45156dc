namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// A byte array encrypter and decrypter function that takes whether or not
	/// it needs to encrypt, and the data to operate on. Have to use a delegate
	/// because encryption keys may be rotated.
	/// </summary>
	public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
