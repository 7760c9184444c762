// Stand-in for Unity's VideoPlayer: the frameReady event, raised for each frame the host's part delivers while sendFrameReadyEvents is on.
namespace UnityEngine.Video;

public sealed class VideoPlayer : Behaviour
{
    public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

    public bool sendFrameReadyEvents { get; set; }
    public event FrameReadyEventHandler frameReady;

    // Host driving: the player has decoded a frame.
    public void DeliverFrame(long frameIdx)
    {
        if (sendFrameReadyEvents) frameReady?.Invoke(this, frameIdx);
    }
}
