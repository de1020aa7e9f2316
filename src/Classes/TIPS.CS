using System;
using System.Collections.Generic;

namespace MusicManager.Classes
{
    /// <summary>
    /// Contains static functions to retrieve tips per tab.
    /// </summary>
    static class Tips
    {
        private const string ViewHelpHeader = "View related help.";
        private const string ViewHelpBody = "Press F1 or click Help->View Help to view help specific to a selected tab. So if you have {0} tab selected and press F1 then {0} tab help will be displayed.";

        private const string ReArrangeColumnsHeader = "Re-arrange or resize columns.";
        private const string ReArrangrColumnsBody = "If you don't like how columns are ordered - press left mouse button on a column and drag it to a desired place. You can also resize columns. Your selection will be saved. Go to Options->Reset->Customization menu to reset all columns widths and order to defaults.";

        private const string BurnTrackHeader = "Burn tracks.";
        private const string BurnTracksBody = "Right click on a playlist or selected tracks and select Burn - selected tracks will be added to Burn tab where you can specify CD name, format and start buring. Note: you can burn tracks from Music, Recorder and iPod tabs to the same CD.";

        internal static List<Tip> GetMusicTabTips()
        {
            return new List<Tip>() { new Tip(ViewHelpHeader, string.Format(ViewHelpBody, "Music")), 
                new Tip("View additional track options.", "Right click on any track to see additional options."), 
                new Tip("Edit track properties.", "To quickly edit single track - select it then left click on it to activate edit mode. Change track name, artist, album, genre and year as you like. Use Tab key to switch between editable tags. To edit multiple tracks - select needed tracks, then right click and select Edit->Properties."), 
                new Tip("Split MP3 tracks.", "Right click on an MP3 track and select Edit->Split."), 
                new Tip(BurnTrackHeader, BurnTracksBody),
                new Tip("Quickly find duplicate tracks.", "Make sure Include Subfolders checkbox is checked then right click on music list and select Find Duplicates. Music Manager will search current music folder and all subfolders for tracks with the same name. Click View All button to return to original list. You can also right click on any folder and select Music Manager -> Find Duplicates. Note: you will never find any duplicates if your current music folder does not contain any subfolders."), 
                new Tip("Explorer integration.", "Right click on your music folder and select \"Music Manager->Open Music\" to quickly load contained music into Music Manager."), 
                new Tip(ReArrangeColumnsHeader, ReArrangrColumnsBody), 
                new Tip("Quckly switch between music folders.", "Use Source dropdown to quickly switch between Music Folder, Record to Folder and Rip to Folder.")};
        }

        internal static List<Tip> GetSplitTabTips()
        {
            return new List<Tip>() { new Tip(ViewHelpHeader, string.Format(ViewHelpBody, "Split")), 
                new Tip("View additional track options.", "Right click on any track to see additional options."), 
                new Tip("How to split a track?", "Select a track, change left and rigth side track names as you like, select split position and click Split. MusicManager will split selected track into two parts and keep original track. Left and right side will be added to the list so you can split them again.")};
        }

        internal static List<Tip> GetRecorderTabTips()
        {
            return new List<Tip>() { new Tip("Sample usage.", "Click \"Record\" button (so you don't miss a thing) then play your favorite Internet radio. Played music will be recorded in mp3 format."), 
                new Tip("Record anything.", "Record anything that you hear from your speakers - Internet radio, Skype conversations, audio broadcasts, etc. For example, play your favorite Internet radio and click \"Record\" button. Music Manager will record sound that goes thru your sound card without any quality loss. Recorded music will be auto split in tracks when a short period of silence is detected."), 
                new Tip("Try not to change volume level.", "Do not change volume level thru your music source program while recording is in progress as it may affect recorded volume level. Use \"Volume\" slider on Record tab or use Windows volume controls."), 
                new Tip("Edit tracks.", "To edit a track that is being recorded - select it then left click on it to activate edit mode. Change track name, artist, album, genre and year as you like. Use Tab key to switch between editable tags. To edit many tracks - select multiple tracks, then right click and select Edit->Properties."), 
                new Tip("Recording tip.", "Always record as you listen to Internet radio. If you like a track then left click on it and change it's name. Once you finish recording, delete all tracks that you didn't name, this way you will never miss your favorite tracks."), 
                new Tip("Adjust auto split settings as neccessary.", "By default recorded music will be split in tracks when 0.1 seconds of silence is detected. Note: some radio stations do not insert silence between tracks so you may have to split tracks manually. Disable auto splitting if you record from microphone."), 
                new Tip("Organize recorded music.", "Use Record to Folder dropdown on Record tab to select a subfolder where recorded music will be saved. Select existing folder or type new folder name to create new folder."), 
                new Tip("Use advanced sound recording options.", "Use advanced sound recording options to record from a specific audio device (microphone for example) or from output of another program. See help for advanced recording options."),
                new Tip(ViewHelpHeader, String.Format(ViewHelpBody, "Recorder")),
                new Tip(ReArrangeColumnsHeader, ReArrangrColumnsBody),
                new Tip(BurnTrackHeader, BurnTracksBody)};
        }

        internal static List<Tip> GetRadioTabTips()
        {
            return new List<Tip>() { new Tip(ViewHelpHeader, String.Format(ViewHelpBody, "Radio")), 
                new Tip("Find radio stations.", "Select desired genre or use keywords to find radio stations. Click View More to see additional results."), 
                new Tip("Sort results.", "You can sort all found radio stations by clicking column headers."), 
                new Tip("Create favorites.", "Add radio stations that you like to favorites so you don't have to find them again. Right click on a radio station and select Add to Favorites. You can set stream ripper settings per favorite (Min/Max Track Size etc) - check Change Ripper Settings and provide custom settings. You can also set track tags per favorite (Artist, Album, Genre) so all recorded tracks will have these tags."),
                new Tip("How to rip radio tracks.", "Right click on a radio station and select Rip to PC, CD or iPod. You can rip as many radio stations at the same time as your connection speed allows. Note: some radio stations do not provide valid track name but display the same track name for all played tracks so you would have to manually split and name tracks, our suggestion is to simply find another radio station out of thousands radio stations that provide track names and have great music:) but if you still want to rip such radio station then use 'Max Track Size' stream ripper setting to split recorded tracks by that size. Note: Rip to iPod option will be enabled when iPod is connected."), 
                new Tip("Rip to PC.", "Ripped tracks will be saved in Rip to Folder specified in Rip settings. Adjust stream ripper settings as you like. Press F1 or click Help->View Help while Rip settings are displayed to get more info about each setting. You can also hover with a mouse pointer over any setting to view more info."), 
                new Tip("Rip to iPod.", "Rip to iPod option will be enabled if iPod is connected. Ripped tracks will be added to selected playlist once track is fully ripped."), 
                new Tip("Rip to CD.", "You can rip tracks to audio CDs. You need to insert blank CD before ripping. Select a couple of radio stations and start ripping to CD. You can either rip a full CD or specify amount of music to rip before CD burning starts. You can specify CD name and type on Burn tab which will be displayed when you start ripping first radio station.")};
        }

        internal static List<Tip> GetRipTabTips()
        {
            return new List<Tip>() { new Tip(ViewHelpHeader, String.Format(ViewHelpBody, "Rip")), 
                new Tip("Play ripped track.", "Double click on a ripper or right click on it and select Play to play currently ripped track."), 
                new Tip("Control rip progress.", "Right click on a ripper and select Finish Current and Stop to stop ripping when current track finishes (so you don't have partial tracks). Select Cancel to stop ripping immediately (you will prompted to save last track). Select Restart to restart ripping - only available if you click on a stopped ripper. Use Restart All, Finish All, Cancel All buttons to apply the same actions but to all applicable rippers. For example, if you click Restart All - only stopped rippers will be restared."), 
                new Tip("View ripped files.", "Right click on a ripper and select Open Folder."),
                new Tip("Add rippers to favorites.", "You can add rippers to favorites in case if you started ripping some radio station and then realized that you like it. Rippers added to favorites will be treated as regular radio stations. Right click on a ripper and select Add to Favorites."), 
                new Tip("Edit ripper settings.", "You can change ripper settings while ripping is in progress, changed settings will take effect immediately. Right click on a ripper and select Properties. You can change global ripper settings in Music Manager settings (click Options->Settings)."), 
                new Tip(ReArrangeColumnsHeader, ReArrangrColumnsBody)};
        }

        internal static List<Tip> GetIPodTabTips()
        {
            return new List<Tip>() { new Tip(ViewHelpHeader, String.Format(ViewHelpBody, "iPod")), 
                new Tip("iPod tab overview.", "iPod tab consists of two sections - playlists on the left side and tracks in a selected playlist on the right side. Top playlist with a red iPod icon is a master playlist, it contains all tracks."), 
                new Tip("Copy tracks from iPod to PC.", "Select needed tracks or playlist and drag and drop it to PC. You can also right click on a playlist or selected tracks and select Copy to PC."), 
                new Tip("Copy tracks to iPod.", "You can drag and drop tracks or folders from PC to iPod. You can also right click on a playlist and select Add Tracks. There is an extra option if you use right click menu - rip tracks from an audio CD to iPod (insert audio CD, right click on a playlist, select Add Tracks then click Rip CD). Be sure to click Save button on iPod tab so your changes are saved or use Options->iPod->Eject menu to disconnect your iPod."), 
                new Tip("Copy tracks from one playlist to another.", "Select needed tracks then drag and drop them to destination playlist."), 
                new Tip("Create new playlist.", "Right click on a top playlist with red iPod icon and select Create Playlist. Be sure to click Save button on iPod tab so your changes are saved or use Options->iPod->Eject menu to disconnect your iPod."), 
                new Tip("Edit track/playlist properties.", "To quickly edit single track or rename a playlist - select it then left click on it to activate edit mode. Change track name, artist, album, genre and year as you like. Use Tab key to switch between editable tags. To edit multiple tracks - select needed tracks, then right click and select Edit->Properties."), 
                new Tip(BurnTrackHeader, BurnTracksBody), 
                new Tip(ReArrangeColumnsHeader, ReArrangrColumnsBody)};
        }

        internal static List<Tip> GetBurnTabTips()
        {
            return new List<Tip>() { new Tip(ViewHelpHeader, String.Format(ViewHelpBody, "Burn")), 
                new Tip("View additional track options.", "Right click on any track to see additional options.")};
        }
    }

    /// <summary>
    /// Represents a tip.
    /// </summary>
    class Tip
    {
        internal Tip(string header, string body)
        {
            pHeader = header;
            pBody = body;
        }

        internal string pHeader { get; private set; }
        internal string pBody { get; private set; }
    }
}
