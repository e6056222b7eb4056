namespace CleanupUsers
{
    // the events of BOKrypto, with its own event arguments
    public delegate void KryptoErrorEventHandler(object sender, KryptoErrorEventArgs e);

    public delegate void KryptoMsgEventHandler(object sender, KryptoMsgEventArgs e);
}
