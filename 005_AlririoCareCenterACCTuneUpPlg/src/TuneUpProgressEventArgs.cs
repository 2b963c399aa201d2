/*
 * Declares two event delegates, each taking a sender and its own event-argument type.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public delegate void TuneUpProgressEventHandler(object sender, TuneUpProgressEventArgs e);
    public delegate void TuneupSpeedPinAnimationEventHandler(object sender, TuneupSpeedPinAnimationEventArgs e);

}
