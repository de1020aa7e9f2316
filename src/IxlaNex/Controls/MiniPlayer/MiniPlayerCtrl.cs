/*
 * Mini player control that forwards the user's volume and seek input to a PlayerCtrl and mirrors
 * that player's volume, track time, progress and UI mode back onto its own bars. The constructor
 * wires layout, color and switch events, but nothing reaches the player until Initialize supplies
 * it, so the handlers that call the player check it for null. Moving or resizing the status
 * control moves and resizes the progress bar with it, and RepositionControls triggers this by
 * placing the status control after the buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MusicManager;
namespace IxlaNex.Controls.MiniPlayer
{
	public partial class MiniPlayerCtrl : ExUserControl
	{
		#region Constants
		/// <summary>
		/// This is a gap in pixels. Twice this gap separates the buttons from the status control,
		/// and one more gap is left free at the right edge.
		/// </summary>
		private const int ButtonCtrlOffset = 3;
		#endregion

		#region Private members
		private MusicManager.Controls.PlayerCtrl PlayerCtr;
		#endregion

		#region Public members
		internal event EventHandler SwitchToRegularPlayer;
		#endregion

		#region Constructors/Initializers
		public MiniPlayerCtrl()
		{
			InitializeComponent();

			this.SetBackColor(MusicManager.Classes.ComplexConstants.DefaultBackColor);
			
			this.playbackStatusCtrl.SwitchToRegularPlayer += new EventHandler(playbackStatusCtrl_SwitchToRegularPlayer);

			MusicManager.MusicManager.CalibrationPart1Completed += this.MusicManager_CalibrationPart1Completed;
		}

		internal void Initialize(MusicManager.Controls.PlayerCtrl playerCtr)
		{
			try
			{
				PlayerCtr = playerCtr;

				// Pushes the volume bar's current value, 50 from the designer unless changed
				// since, to the player so that both start in step.
				PlayerCtr.SetVolume(volumeCtrl.pVolume);

				playbackStatusCtrl.Initialize(this.PlayerCtr, this);
				playerButtonsCtrl.Initialize(this.PlayerCtr, this);

				// These subscriptions are made on every call, so calling Initialize twice attaches
				// each handler twice.
				PlayerCtr.pPlayerButtonsCtr.VolumeChanged += pPlayerButtonsCtr_VolumeChanged;
				PlayerCtr.pPlayerButtonsCtr.TrackProgressChanged += pPlayerButtonsCtr_TrackProgressChanged;
				PlayerCtr.pPlayerButtonsCtr.TrackTimeChanged += pPlayerButtonsCtr_TrackTimeChanged;
				PlayerCtr.pPlayerButtonsCtr.UIModeChanged += pPlayerButtonsCtr_UIModeChanged;
				PlayerCtr.SecondsRemainingStatusChanged += PlayerCtrOnSecondsRemainingStatusChanged;
			}
			catch (Exception ex)
			{
				Logger.LogException("e7285934-378a-494e-9e30-bd54d2c29292", ex);
			}
		}
		#endregion

		#region Methods
		internal void RepositionControls()
		{
			try
			{
				#region Playback Status Control
				//Position themainControl's label after the playerButtonsCtrl
				playbackStatusCtrl.Location = new Point((playerButtonsCtrl.Location.X + playerButtonsCtrl.Width + (ButtonCtrlOffset * 2)), playbackStatusCtrl.Location.Y);
				//Resize the width of the mainControl's label to make most of the space available, but still leave us with some room to resize
				playbackStatusCtrl.Width = (this.Width - playerButtonsCtrl.Width) - (ButtonCtrlOffset * 2) - ButtonCtrlOffset;
			}
			#endregion
			catch (Exception exc)
			{
				Logger.LogException("6676a4f5-12f9-4d32-bea2-5ce06a46f51f", exc);
			}
		}
		#endregion

		#region Non-Streamed Events Handlers
		void playbackStatusCtrl_SwitchToRegularPlayer(object sender, EventArgs e)
		{
			try
			{
				// The event is null when nobody has subscribed, so raising it without this check
				// would throw.
				if (SwitchToRegularPlayer != null)
				{
					this.SwitchToRegularPlayer(this, new EventArgs());
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogException("b1605c6d-a3b4-4586-bb8c-8a8dae544067", ex);
			}
		}

		/// <summary>
		/// Replaces the default color set in the constructor with the calibrated panel color, on
		/// both the control and its main panel.
		/// </summary>
		void MusicManager_CalibrationPart1Completed(object sender, MusicManager.Classes.ColorCalibrationHelper calibrator)
		{
			SetBackColor(calibrator.pPanelColor);
		}

		private void SetBackColor(Color color)
		{
			this.BackColor = color;
			pnlMain.BackColor = color;
		}
		#endregion

		#region Streamed Events Handlers
		#region Volume Control
		private void volumeCtrl_VolumeChanged(object sender, int newValue)
		{
			try
			{
				if (PlayerCtr != null)
				{
					this.PlayerCtr.SetVolume(newValue);
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogException("d6134173-06b0-4553-89bb-9b779805456d", ex);
			}
		}

		void pPlayerButtonsCtr_VolumeChanged(object sender, int newValue)
		{
			try
			{
				try
				{
					// The bar's own handler is detached while its value is set, so mirroring the
					// player's volume does not call SetVolume back on the player. The finally
					// block reattaches the handler even if setting the value fails.
					volumeCtrl.VolumeChanged -= volumeCtrl_VolumeChanged;

					volumeCtrl.pVolume = newValue;
				}
				catch (Exception ex)
				{
					Logger.LogException("946b9258-7f90-42a4-becc-c3f67d23dec0", ex);
				}
			}
			finally
			{
				volumeCtrl.VolumeChanged += volumeCtrl_VolumeChanged;
			}
		}
		#endregion

		#region Playback Status
		private void playbackProgressCtrl_PositionChanged(object sender, int newValue)
		{
			try
			{
				if (PlayerCtr != null)
				{
					// Seeks the player when the user moves the progress bar; before Initialize the
					// move has no effect.
					this.PlayerCtr.SetTrackPosition(newValue);
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogException("e51ee2fa-1839-4a23-b283-dd9462ad9641", ex);
			}
		}

		private void playbackProgressCtrl_PositionChanging(object sender, bool changing)
		{
			try
			{
				if (PlayerCtr != null)
				{
					this.PlayerCtr.SetTrackPositionChanging(changing);
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogException("f2ec9f63-ae75-4dea-946c-596e1e9ec381", ex);
			}
		}

		void pPlayerButtonsCtr_TrackTimeChanged(object sender, long secondsPlayed, long secondsRemaining)
		{
			try
			{
				// Copies the played and remaining seconds reported by the player's buttons control
				// onto the mini progress bar.
				this.playbackProgressCtrl.pSecondsPlayed = secondsPlayed;
				this.playbackProgressCtrl.pSecondsRemaining = secondsRemaining;
			}
			catch (System.Exception exc)
			{
				Logger.LogException("349db4b5-c338-4ffd-bc4b-0c3fa6fe7c8f", exc);
			}
		}

		void pPlayerButtonsCtr_TrackProgressChanged(object sender, MACTrackBar tb)
		{
			try
			{
				// Copies the range and the position from the player's track bar, so the mini bar
				// shows the same point in the track.
				this.playbackProgressCtrl.pMaximum = tb.Maximum;
				this.playbackProgressCtrl.pMinimum = tb.Minimum;
				this.playbackProgressCtrl.pValue = tb.Value;
			}
			catch (System.Exception exc)
			{
				Logger.LogException("153b28c5-d0e6-4c06-ae13-1d1ec95861aa", exc);
			}
		}

		private void PlayerCtrOnSecondsRemainingStatusChanged(object sender, bool enabled)
		{
			try
			{
				this.playbackProgressCtrl.ShowSecondsRemaining(enabled);
			}
			catch (System.Exception exc)
			{
				Logger.LogException("702046d6-0253-423f-b26c-263dcdb9137e", exc);
			}
		}
		#endregion

		#region UIMode
		void pPlayerButtonsCtr_UIModeChanged(object sender, MusicManager.Controls.PlayerCtrl.UIMode mode)
		{
			try
			{
				// Remaining time is shown only in the Online and IPhoneITouch modes, and the
				// progress bar is hidden only in the two radio modes. Whichever of this handler
				// and the seconds-remaining handler runs last decides whether remaining time is
				// shown.
				if (mode == MusicManager.Controls.PlayerCtrl.UIMode.Online || mode == MusicManager.Controls.PlayerCtrl.UIMode.IPhoneITouch)
				{
					this.playbackProgressCtrl.ShowSecondsRemaining(true);
				}
				else
				{
					this.playbackProgressCtrl.ShowSecondsRemaining(false);
				}

				if (mode == MusicManager.Controls.PlayerCtrl.UIMode.AdvancedRadio || mode == MusicManager.Controls.PlayerCtrl.UIMode.SimpleRadio)
				{
					this.playbackProgressCtrl.ShowProgressBar(false);
				}
				else
				{
					this.playbackProgressCtrl.ShowProgressBar(true);
				}
			}
			catch (System.Exception exc)
			{
				Logger.LogException("4369f8be-ea40-4ba7-977a-bf7922fb85a2", exc);
			}
		}
		#endregion

		private void playbackStatusCtrl_LocationChanged(object sender, EventArgs e)
		{
			// Keeps the progress bar's X aligned with the status control, while Y stays where the
			// designer put it.
			playbackProgressCtrl.Location = new System.Drawing.Point(playbackStatusCtrl.Location.X, playbackProgressCtrl.Location.Y);
		}

		private void playbackStatusCtrl_SizeChanged(object sender, EventArgs e)
		{
			// Keeps the progress bar exactly as wide as the status control above it.
			playbackProgressCtrl.Width = playbackStatusCtrl.Width;
		}
		#endregion
	}
}
