namespace com.syrorel.util
{
    /// <summary>
    /// The phase of a value in AsStateObservable: the first after (re)subscribing, the later ones, and the end.
    /// </summary>
    public enum State
    {
        Start,
        Performing,
        Competed,
    }
}
