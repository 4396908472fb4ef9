using System;
using Microsoft.Win32;

namespace Reader
{
  using TORRADOR.Readers;
  using TORRADOR.Readers.FullPage;

  /// <summary>
  /// The DocumentReader class is the main management object for all reader functions
  /// </summary>
  public class DocumentReader
  {
    /// <summary>
    /// Raised for each codeline read; it runs on the reader SDK callback thread, not the caller's
    /// thread.
    /// </summary>
    public event EventHandler<CodelineData> ProcessDataCompleted;

    /// <summary>
    /// Setup the reader interface.
    /// </summary>
    public void Init()
    {
      // Reports the not-initialised state before anything is started.
      this.UpdateState(ReaderState.READER_NOT_INITIALISED);

      prDocStartTime = DateTime.UtcNow;

      // We have to subscribe to this event to handle machine sleep on Windows 10
      // This event is also raised on Windows 7, but is redundant as long as we 
      // subscribe to the event on the reader.
      Microsoft.Win32.SystemEvents.PowerModeChanged += this.OnPowerModeChanged;

      // Initialize the reader without applying settings from the platform settings file
      TORRADOR.Readers.FullPage.Reader.Initialise(new DataDelegate( this.DataCallbackThreadHelper ),
                        new EventDelegate( this.EventCallbackThreadHelper ),
                        new ErrorDelegate( this.ErrorCallbackThreadHelper ),
                        null,
                        true,
                        /*aHandlePlatform =*/ false );
    }

    /// <summary>
    /// Thin private helper to call the actual data event handler.
    /// We do this in a generic sort of way.
    /// </summary>
    private void DataCallbackThreadHelper(DataType aDataType, object aData)
    {
      // Exceptions are swallowed so a failing subscriber cannot propagate back into the unmanaged
      // callback.
      try
      {
        if (aData != null)
        {
          switch (aDataType)
          {
            case DataType.CD_CODELINE_DATA:
              {
                // The payload arrives boxed, so it is unboxed to the codeline struct before being
                // passed on.
                CodelineData cdata = (CodelineData)aData;
                this.ProcessDataCompleted?.Invoke(this, cdata);
              }
              break;
            // Image data types are received but ignored.
            case DataType.CD_IMAGEIR:
            case DataType.CD_IMAGEVIS:
            case DataType.CD_IMAGEPHOTO:

            default:
              break;
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Eventing helper used for initialising the settings and errors.
    /// </summary>
    private void EventCallbackThreadHelper(EventCode aEventType)
    {
      try
      {
        // Settings are fetched once the SDK reports them initialised; the result is not stored.
        if (aEventType == EventCode.SETTINGS_INITIALISED)
        {
          ReaderSettings rs;
          TORRADOR.Readers.FullPage.Reader.GetSettings( out rs );
        }

        this.UpdateState( TORRADOR.Readers.FullPage.Reader.GetState() );
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// On error helper, this comes from the reader SDK itself when an error occurs.
    /// The error is not acted upon.
    /// </summary>
    /// <param name="aErrorCode">The failure code that was returned</param>
    private void ErrorCallbackThreadHelper(ErrorCode aErrorCode, String aErrorMessage)
    {
    }

    /// <summary>
    /// Handle any power state change events.
    /// Sleep and resume seem to cause some instability, so we suspend and enable
    /// the device here to clear it out.
    /// </summary>
    private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
      switch (e.Mode)
      {
        case PowerModes.Resume:
          // system is resuming operation after being suspended.
          // We give the camera time to wake up...
          System.Threading.Thread.Sleep( 5000 );
          // Restores the state captured at suspend, which defaults to enabled if no suspend was
          // seen first.
          TORRADOR.Readers.FullPage.Reader.SetState( prPreviousState, true );
          this.UpdateState( prPreviousState );
          break;

        case PowerModes.Suspend:
          // OS is going to suspend, our previous state is stored, so we can use
          // that when we resume to put it back where it was
          ReaderState state = TORRADOR.Readers.FullPage.Reader.GetState();
          // Stored before the switch so resume restores even states this handler does not suspend.
          prPreviousState = state;

          switch (state)
          {
            // These states have no running device to suspend, so nothing is done for them.
            case ReaderState.READER_NOT_INITIALISED:
            case ReaderState.READER_ERRORED:
            case ReaderState.READER_TERMINATED:
              break;

            default:
              if (state != ReaderState.READER_SUSPENDED)
              {
                TORRADOR.Readers.FullPage.Reader.SetState( ReaderState.READER_SUSPENDED, true );
                this.UpdateState( ReaderState.READER_SUSPENDED );

                // wait for the reader to suspend
                do
                {
                  // Polls every 10 ms until the state changes; there is no timeout, so the suspend
                  // handler waits as long as the reader keeps its old state.
                  System.Threading.Thread.Sleep( 10 );
                  state = TORRADOR.Readers.FullPage.Reader.GetState();

                } while (state == prPreviousState);
              }
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Works out the seconds elapsed since the document start time.
    /// </summary>
    /// <param name="state">The state of the reader, but not actually used.</param>
    private void UpdateState( ReaderState state )
    {
      // Ticks are 100 ns, so dividing by 10,000,000 gives whole seconds; 25,000,000 ticks gives 2.
      int seconds = (int)((DateTime.UtcNow - prDocStartTime).Ticks / TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// Shutdown the reader interface and prepare it for garbage collection.
    /// </summary>
    public void ShutDown()
    {
      // Init subscribes again, so a shut-down reader is no longer kept alive by this event.
      Microsoft.Win32.SystemEvents.PowerModeChanged -= this.OnPowerModeChanged;

      try
      {
        // A missing native library during shutdown is ignored; other exceptions reach the caller.
        TORRADOR.Readers.FullPage.Reader.Shutdown();
      }
      catch (DllNotFoundException) { }
    }

    protected DateTime prDocStartTime = DateTime.UtcNow;
    private ReaderState prPreviousState = ReaderState.READER_ENABLED;
  }
}
