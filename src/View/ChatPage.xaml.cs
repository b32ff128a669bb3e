using JalsaLor.Maui.ViewModel;
using JalsaLor.Maui.Model;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using JalsaLor.Maui.Helpers;
using System.Text.Json;
using JalsaLor.Maui.Services;
using JalsaLor.Models;
using JalsaLor.Common;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using JalsaLor.Maui.Resources.Translations;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
#if __ANDROID__
using JalsaLor.Platforms.Android;
#endif
namespace JalsaLor.Maui.View;

public partial class ChatPage : ContentPage
{
	ChatViewModel? _viewModel;
	readonly Info _info;
	readonly JalsaLorService _jalsaLorService;

    readonly SemaphoreSlim _semaphoreMessage;
	// label defines the bottom of the stack layout
	// it is where we scroll bump against so it will fire reliably
    Label? _bottomLabel = null;
    bool _isScrolling = false;
    const string buildUp = "UP";
    const string buildDown = "DOWN";
	bool _buildInProgress = false;

	Style _mediumLabelStyle = new Style(typeof(Label));
	Style _smallLabelBoldStyle = new Style(typeof(Label));
	Style _thinHorizontalLineStyle = new Style(typeof(BoxView));
	Style _chatDateStyle = new Style(typeof(Frame));
	Color labeltextColor = new Color();
	DateTime _priorMsgDate = DateTime.MinValue;

	public ChatPage(ChatViewModel viewModel, Info info, JalsaLorService jalsaLorService)
	{
		InitializeComponent();
		
		BindingContext = viewModel;
		_viewModel = viewModel;
		_viewModel.IsCM = Helpers.Shared.IsChatMaster(info);
		_info = info;
		_jalsaLorService = jalsaLorService;
		_semaphoreMessage = new SemaphoreSlim(1, 1);
	}
	
	protected override async void OnAppearing()
	{
        await Task.Yield();
	
		base.OnAppearing();

		await _info.SignalrStart(true);

		ChatEntry.IsVisible = true;

		bool found = false;
		int sendGroId = _viewModel.Chat.ChaGroId;
		for (int i = 0; i < _info.MyMemberData.MySendGroups.Count; i++)
		{
			var groId = _info.MyMemberData.MySendGroups.Keys.ElementAt(i);
			if (sendGroId == groId)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			ChatEntry.IsVisible = false;
		}

		if (_info.MyMemberData.MyMember.MemReadOnly)
			ChatEntry.IsVisible = false;

		if (!_info.MyMemberData.MyMember.MemAdult)
		{
			// age 12 and above can chat in the global chat groups
			int myAge = 0;
			var today = DateTime.Today;
			if (!_info.MyMemberData.MyMember.MemBirthDate.HasValue)
				myAge = 11; // assume too young
			else
			{
				var dob = _info.MyMemberData.MyMember.MemBirthDate.Value;

				myAge = today.Year - dob.Year;
				if (dob.Date > today.AddYears(-myAge)) myAge--;
			}
			if (myAge < 12)
				ChatEntry.IsVisible = false;
		}

		if (sendGroId == _info.MyMemberData.MyUnit.UniGroId || 
			!_info.MyMemberData.MyMember.MemAdult)
			ToolbarItems.Remove(ToolBarLeaveGroup);
		
		await RebuildPage(buildDown);
		ChatScrollView.Scrolled += OnScroll;

		_info.FileArrivedRoutine = MessageArrived;
	}

	DateTime _lastScroll = DateTime.MinValue;

	async void OnScroll(object? sender, ScrolledEventArgs e)
	{
		if (_buildInProgress)
			return;
		if (_isScrolling)
			return;
		if (IsBusy)
			return;

		try
		{
			IsBusy = true;

			var currentTime = DateTime.Now;

			if (currentTime < _lastScroll.AddSeconds(1))	// don't try to scroll again fora bit.
				return;

			if (e.ScrollY + ChatScrollView.Height + 1 > Vsl.Height) // we're at the bottom !!
			{
				_lastScroll = currentTime;
                await RebuildPage(buildDown);  // scroll to the new bottom
			}

			if (e.ScrollY == 0)
			{
				_lastScroll = currentTime;
                await RebuildPage(buildUp);
				await ChatScrollView.ScrollToAsync(0, 0, false);	// go to the top
			}
		}
		finally
		{
			IsBusy = false;
		}
	}

	int _lastSeq = -1;
	DateTime _lastDate = DateTime.MinValue;

	async void MessageArrived(string filepath, Dictionary<string, string> messageDict)
	{
		// file type change here!!
		bool typeChange = false;
        var groId = int.Parse(messageDict["G"]);
		if (messageDict["F"] == "P")
		{
			typeChange = true;
            string groupFolder = ChatsViewModel.GetGroupFolder(groId.ToString());
			var fileToDelete = Path.Combine(groupFolder, messageDict["T"]);
			if (IsInsideFolder(groupFolder, fileToDelete) && File.Exists(fileToDelete))
				File.Delete(fileToDelete);
			var fileName = ChatsViewModel.GetMessageFilename(messageDict["D"], messageDict["S"]);
			fileToDelete = Path.Combine(groupFolder, fileName);
			if (File.Exists(fileToDelete))
				File.Delete(fileToDelete);
		}

        // don't do anything if this isn't the current group
		if (_viewModel.Chat.ChaGroId != groId)
		{
			foreach (var chat in _viewModel.ChatList)
			{
				if (chat.ChaGroId == groId)
				{
					chat.ChaDiskOutOfSynch = true;
					break;
				}
			}
			return;
		}
		bool rebuildAll = false;
		if (typeChange)	// need to rebuild the page
        {
            rebuildAll = true;
		}
		int seq = int.Parse(messageDict["P"]);
		if (_lastSeq == -1 || seq != _lastSeq + 1 )	// need to rebuild the page
			rebuildAll = true;
		_lastSeq = seq;
		_lastDate = DateTime.Today;
		await Dispatcher.DispatchAsync(async () =>
		{
			if (rebuildAll)
				await RebuildPage(buildDown);
			else
				_ = await MessageArrivedPhase2(filepath);  // this returns null, so just ignore it!!
		});
    }

	async Task<string?> MessageArrivedPhase2(string filepath)
    {
		try
		{
            await _semaphoreMessage.WaitAsync();
            await DisplayOneMessageFile(filepath);
			await SetScrollTimer();
		}
		finally
		{
			_semaphoreMessage.Release();
		}
		return null;
    }

	async void RefreshClick(object? sender, EventArgs e)
	{
		if (IsBusy)
			return;
		try
		{
			IsBusy = true;
			await RebuildPage(buildDown);
		}
		finally
		{
			IsBusy = false;
		}
	}

	void OldCode()
	{
		_ = new System.Threading.Timer(_ =>
		{
			if (_buildInProgress)
				return;
			MainThread.BeginInvokeOnMainThread(async () => 
			{
				await DoTheScroll();
			});

			// let's pop a few scrolls in there to try to get it done!!
			_ = new System.Threading.Timer(b =>
			{
				if (_buildInProgress)
					return;
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					if (ChatScrollView.ScrollY < 1) // DoTheScroll works, we don't need to keep going
					{
						await DoTheScroll();
					}
				});
				_ = new System.Threading.Timer(b =>
				{
					if (_buildInProgress)
						return;
					MainThread.BeginInvokeOnMainThread(async () =>
					{
						if (ChatScrollView.ScrollY < 1) // DoTheScroll works, we don't need to keep going
						{
							await DoTheScroll();
						}
					});
				}, null, 200, Timeout.Infinite);
			}, null, 200, Timeout.Infinite);
		}, null, 100, Timeout.Infinite);
	}

	async Task SetScrollTimer()
	{
		// first try this once, then if no go, 
		// start a chain of timers to try it again

		if ((ChatScrollView.ScrollY < 1) && !_buildInProgress)
		{
            await DoTheScroll();
        }
        var t = Application.Current.Dispatcher.CreateTimer();
        t.Interval = TimeSpan.FromMilliseconds(100);
        t.IsRepeating = false;
        t.Tick += (s, e) =>
        {
            TimerPop1();
        };
        t.Start();
    }

    void TimerPop1()
	{
		if (_buildInProgress)
			return;
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			await DoTheScroll();
		});
        // let's pop a few more timers
        var t = Application.Current.Dispatcher.CreateTimer();
        t.Interval = TimeSpan.FromMilliseconds(200);
        t.IsRepeating = false;
        t.Tick += (s, e) =>
        {
            TimerPop2();
        };
        t.Start();
    }

    void TimerPop2()
    {
        if (_buildInProgress)
            return;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (ChatScrollView.ScrollY < 1) // DoTheScroll works, we don't need to keep going
            {
                await DoTheScroll();
            }
        });
		// let's try one more
        var t = Application.Current.Dispatcher.CreateTimer();
        t.Interval = TimeSpan.FromMilliseconds(200);
        t.IsRepeating = false;
        t.Tick += (s, e) =>
        {
            TimerPop3();
        };
        t.Start();
    }

    void TimerPop3(bool last = false)
    {
        if (_buildInProgress)
            return;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (ChatScrollView.ScrollY < 1) // DoTheScroll works, we don't need to keep going
            {
                await DoTheScroll();
            }
        });
        if (last)
            return;     // the chain ends here
        var t = Application.Current.Dispatcher.CreateTimer();
        t.Interval = TimeSpan.FromMilliseconds(100);
        t.IsRepeating = false;
        t.Tick += (s, e) =>
        {
            TimerPop3(true);
        };
        t.Start();
    }


    async Task DoTheScroll()
    {
        try
        {
            _isScrolling = true;
            await ChatScrollView.ScrollToAsync(Vsl, ScrollToPosition.End, false);
        }
		finally
		{
			_isScrolling = false;
		}
    }

	// I think making this async is counter productive - the user doesn't want to wait around
	// looking at a busy page while the messages retrieve!
    async void MoreClick(object? sender, EventArgs e)
	{
        if (IsBusy)
			return;
		try
		{
			IsBusy = true;
			// get the next page of messages and reload
			await RebuildPage(buildUp);
			await ChatScrollView.ScrollToAsync(0, 0, false);    // go to the top
		}
		finally
		{
			IsBusy = false;
		}
    }


	async Task RebuildPage(string direction)
	{
		if (_viewModel == null)
			return;

		_bottomLabel = null;

        try
        {

            _buildInProgress = true;

            // read the control file containing the earliest message date that is on disk
            // and the newest on disk
            // the control file is JSON serialization of a dictionary of strings

            var groupFolder = ChatsViewModel.GetGroupFolder(_viewModel.Chat.ChaGroId.ToString());
            Dictionary<string, string>? cntlDict = null;

            if (!Directory.Exists(groupFolder))  // shouldn't happen, but let's not crash
                Directory.CreateDirectory(groupFolder);

            string controlFilepath = Path.Join(groupFolder, "ControlFile.txt");
            if (File.Exists(controlFilepath))
            {
                try
                {
                    using var cfs = File.OpenRead(controlFilepath);
                    cntlDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(cfs);
                }
                catch
                {
                    // if we are here the file is corrupt and we will just build it from scratch
                    cntlDict = null;
                }
            }
            if (cntlDict == null)
            {
                cntlDict = new Dictionary<string, string>();
                // now store initial data - nothing on the disk yet
                cntlDict.Add("UpToDateThru", DateTime.MinValue.ToString("O"));
                cntlDict.Add("DownToDateThru", DateTime.MinValue.ToString("O"));
            }
            DateTime downtoDate = DateTime.ParseExact(cntlDict["DownToDateThru"], "O", null);
            DateTime uptoDate = DateTime.ParseExact(cntlDict["UpToDateThru"], "O", null);

            if (!_info.MyMemberData.MySubscribeGroups.ContainsKey(_viewModel.Chat.ChaGroId))
			{
				await Shell.Current.Navigation.PopAsync(true); // give up!!
				return;
            }

            bool forward = false;	// future messages to get.
			int maxMessages = Preferences.Default.Get("JalsaLorMessageCount", 100);  // default is 100
			List<Message>? msgList;

			if (direction == buildDown)
			{
                // try for newer messages to stay at bottom
                if (uptoDate == DateTime.MinValue)  // first time requesting this group
                {
					// pad the date by 3 minutes
                    msgList = await _jalsaLorService.GetMessages(_viewModel.Chat.ChaGroId, DateTime.UtcNow.AddMinutes(3), false, maxMessages, _viewModel.Chat.ChaName);
					// save a last view date
					var gm = await Info.NewGroupMember(_info);
					gm.GrmGroId = _viewModel.Chat.ChaGroId;
					gm.GrmMemId = _info.MyMemberData.MyMember.MemId;
					var ans = await gm.Fetch();
					if (ans)
					{
						gm.GrmLastViewDateTime = DateTime.UtcNow;
						await gm.Update();
					}
                }
                else
				{
                    msgList = await _jalsaLorService.GetMessages(_viewModel.Chat.ChaGroId, uptoDate, true, maxMessages, _viewModel.Chat.ChaName);
					forward = true;	// assume the worst - likely if all the messages are newer than what we already have
                }
            }
            else  // we are scrolling up so we get older messages
            {
                msgList = await _jalsaLorService.GetMessages(_viewModel.Chat.ChaGroId, downtoDate, false, maxMessages, _viewModel.Chat.ChaName);
            }

            if (msgList == null)
            {
                // very serious error
                await Shell.Current.Navigation.PopAsync(false); // give up!!
                return;
            }

            DateTime firstDate = DateTime.MinValue;
            DateTime lastDate = DateTime.MinValue;
			int actualMessages = msgList.Count;

            foreach (var m in  msgList)
            {
                if (firstDate == DateTime.MinValue)
                    firstDate = m.MesSentTime;
                lastDate = m.MesSentTime;

                var d = m.GetDict();
                // we will either put the message on disk, or delete the target of a "P" message

                string fileName = ChatsViewModel.GetMessageFilename(m.MesSentTime.ToString("O"), m.MesSeq.ToString());
                if (!Directory.Exists(groupFolder))  // shouldn't happen, but let's not crash
                    Directory.CreateDirectory(groupFolder);
                if(d["F"] == "P")  // if we get a Purge message it should be here!
                {
                    // just remove the target message
					var deleteFile = Path.Combine(groupFolder, d["T"]);
					if (IsInsideFolder(groupFolder, deleteFile) && File.Exists(deleteFile))
					{
						File.Delete(deleteFile);
					}
                }
                else
				{
                    // messages from member 1 get a special filename ending in an "R"
                    if (m.MesMemId == 1)
                        fileName = fileName[..^4] + "R" + ".txt";
                    var fullFileName = Path.Combine(groupFolder, fileName);
                    string messageText = JsonSerializer.Serialize(d);
                        File.WriteAllText(fullFileName, messageText);
						if (fullFileName.EndsWith("R.txt"))
							await _info.CleanupReminders(fullFileName, d);
                }
			}

            // write new control file with the times we just got
            // UpToDateThru is the max message time we have on file
            // DownToDateThru is the lowes we have.
            if (msgList.Count > 0)
            {
                if (uptoDate == DateTime.MinValue)
                {
                    cntlDict["UpToDateThru"] = firstDate.ToString("O");
                    cntlDict["DownToDateThru"] = lastDate.ToString("O");
                }
                else if (direction == buildDown)
                    cntlDict["UpToDateThru"] = lastDate.ToString("O");
                else
                    cntlDict["DownToDateThru"] = lastDate.ToString("O");

                    // now remake it.
                    string controlFileText = JsonSerializer.Serialize(cntlDict);
                    File.WriteAllText(controlFilepath, controlFileText);
            }

            // get the styles
            if (Application.Current.Resources.TryGetValue("MediumLabel", out object value))
            {
                _mediumLabelStyle = (Style)value;
            }

            if (Application.Current.Resources.TryGetValue("SmallLabelBold", out value))
			{
				_smallLabelBoldStyle = (Style)value;
			}

            if (Application.Current.Resources.TryGetValue("ThinHorizontalLine", out value))
            {
                _thinHorizontalLineStyle = (Style)value;
            }

            if (Application.Current.Resources.TryGetValue("ChatDate", out value))
			{
				_chatDateStyle = (Style)value;
			}

			if (Application.Current.Resources.TryGetValue("Labeltext", out value))
			{
				labeltextColor = (Color)value;
			}

			var files = Directory.GetFiles(groupFolder, "*.txt").ToList();

			Vsl.Clear();
			_priorMsgDate = DateTime.MinValue;
			if (files.Count() == 0)
			{
				Label noMsgs = new Label
				{
					Text = AppResources.NoMessagesFound,
					Style = _smallLabelBoldStyle
				};
				Vsl.Add(noMsgs);
				_buildInProgress = false;
				return;
			}
			else
			{
                try
                {
                    await _semaphoreMessage.WaitAsync();
                    // a rebuild that ran meanwhile (a message arrived) has added its own: start again
                    Vsl.Clear();
                    _priorMsgDate = DateTime.MinValue;

                    files.Sort();

                    foreach (var f in files)
                    {
                        // the control file is json serialized the same way as a message
                        if (Path.GetFileName(f) != "ControlFile.txt")
                        {
                            var fullFileName = Path.Combine(groupFolder, f);
                            await DisplayOneMessageFile(fullFileName);
                        }
                    }
                }
                finally
                {
                    _buildInProgress = false;
                    _semaphoreMessage.Release();
                }
            }
			if (actualMessages == maxMessages && forward)
			{
				Label more = new Label
				{
					Text = AppResources.ScrollDownForMore,
					Style = _smallLabelBoldStyle,
				};
				Vsl.Add(more);
                _bottomLabel = more;
            }


			if (direction == buildDown)
			{
                // don't do the scroll if we are building forward - so the user can stay there
                // otherwise keep scrolling as we get more messages
                await SetScrollTimer();
            }

        }
        catch (Exception ex)
        {
            _buildInProgress = false;
            await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
        }
    }

	static bool IsInsideFolder(string folder, string path)
	{
		string baseFull = Path.GetFullPath(folder);
		if (!baseFull.EndsWith(Path.DirectorySeparatorChar))
			baseFull += Path.DirectorySeparatorChar;
		return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.Ordinal);
	}

	// we will do the parsing of the file here too
	async Task DisplayOneMessageFile(string filePath)
	{
		DateTime msgDateTime = DateTime.MinValue;
		VerticalStackLayout vslMsg = new VerticalStackLayout
		{
			ClassId = Path.GetFileName(filePath)
		};

        try
		{
            Dictionary<string, string>? msgDict;
            try
            {
                using FileStream fs = File.OpenRead(filePath);
                msgDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fs);
            }
            catch
            {
                // unreadable file or messed up json - we abandon this message!!
                return;
            }
            if (msgDict["F"] == "D" || msgDict["F"] == "P")
				return; // message deleted or purged - don't display it.

			// for developers - double tap to delete
			bool mayDelete = false;

			// chat master can delete any message.  Also moderators as messages on Moderator group
			// a member can delete an own message
			if (_viewModel.IsCM || msgDict["O"] == _info.MyMemberData.MyMember.MemId.ToString())
				mayDelete = true;
			if (_viewModel.Chat.ChaName == "Moderators" && msgDict["M"] != "0")	// 0 for admin messages, otherwise not an admin
				mayDelete = false;	// moderator cannot delete non-admin message
			if (mayDelete)
			{
				var doubleTap = new TapGestureRecognizer
				{
					NumberOfTapsRequired = 2,
				};
				doubleTap.Tapped += MessageDelete_Clicked;
				vslMsg.GestureRecognizers.Add(doubleTap);
				ToolTipProperties.SetText(vslMsg, AppResources.DoubleTapToDelete);
			}

			// right swipe to go back to chats page
			var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			swipeRight.Swiped += SwipeRight;
			vslMsg.GestureRecognizers.Add(swipeRight);

			string memberName = await _jalsaLorService.GetMemberName(int.Parse(msgDict["O"]));
			msgDateTime = Message.ParseSentDateTime(msgDict["D"]).ToLocalTime();

			// break the messages by date
			if (msgDateTime.Date != _priorMsgDate)
			{
				Grid grd = new Grid()
				{
					RowDefinitions = { new RowDefinition() },
					ColumnDefinitions = { new ColumnDefinition() }
				};
				grd.RowDefinitions[0].Height = GridLength.Auto;
				grd.ColumnDefinitions[0].Width = GridLength.Star;

				BoxView thl = new BoxView()
				{
					Margin = new Thickness(0),
					Style = _thinHorizontalLineStyle
				};
				grd.Children.Add(thl);


				Frame dateFrame = new Frame
				{
					HorizontalOptions = LayoutOptions.Center,
					Style = _chatDateStyle,
					Padding = new Thickness(0)
				};
				grd.Children.Add(dateFrame);


				var dateLabel = new Label
				{
					FontSize = 14,
					HorizontalOptions = LayoutOptions.Center,
					Padding = new Thickness(6, 0, 6, 0),
					Margin = new Thickness(0, 0, 0, 2),
					TextColor = labeltextColor,
					Text = ChatsViewModel.GetMessageDate(msgDateTime),
					LineBreakMode = LineBreakMode.NoWrap
				};
				dateFrame.Content = dateLabel;

				Vsl.Add(grd);

				_priorMsgDate = msgDateTime.Date;
			}

			// username - and delete or flag buttons if appropriate

			HorizontalStackLayout hSL = new HorizontalStackLayout();
			Label userNameLabel = new Label
			{
				Text = memberName,
				Style = _smallLabelBoldStyle,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
			Label timeLabel = new Label
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Text = msgDateTime.ToString("   h:mm tt")
			};
			hSL.Children.Add(userNameLabel);
			hSL.Children.Add(timeLabel);

			// message flags if the user can take action
			// (we are in moderators group, the message flag is not Admin - can't delete admin messages here,
			//  and this user has rights to send)
			if (_viewModel.Chat.ChaName == "Moderators" 
					&& msgDict["M"] != "0"
					&& _info.MyMemberData.MySendGroups.ContainsKey(_viewModel.Chat.ChaGroId)
                    && !_info.MyMemberData.MyMember.MemReadOnly)
			{
				if (msgDict["F"] == "B")
				{
					// unset the blocked button
					var bLabel = new Label
					{
						Margin = new Thickness(20, 0, 0 ,0),
						Style = _smallLabelBoldStyle,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						Text = AppResources.Blocked,
						ClassId = string.Empty
					};
					hSL.Children.Add(bLabel);

					var ubBtn = new Button
					{
						FontSize = 24,
						Text = AppResources.Unblock,
						Padding = new Thickness(10, 0, 10, 0),
                        Scale = 0.5f,
                        ClassId = Path.GetFileName(filePath)
					};
					ubBtn.Clicked += BlockUnblockButton_Clicked;
					hSL.Children.Add(ubBtn);

					var dBtn = new Button
					{
						FontSize = 24,
						Text = AppResources.Delete,
						Padding = new Thickness(10, 0, 10, 0),
                        Scale = 0.5f,
                        ClassId = Path.GetFileName(filePath)
					};
					dBtn.Clicked += DeleteButton_Clicked;
					hSL.Children.Add(dBtn);
				}
				else
				{
					var ubBtn = new Button
					{
						FontSize = 24,
						Text = AppResources.Approve,
						Padding = new Thickness(10, 0, 10, 0),
                        Scale = 0.5f,
                        ClassId = Path.GetFileName(filePath)
					};
					ubBtn.Clicked += ApproveButton_Clicked;
					hSL.Children.Add(ubBtn);

					var dBtn = new Button
					{
						FontSize = 24,
						Text = AppResources.Block,
						Padding = new Thickness(10, 0, 10, 0),
                        Scale = 0.5f,
                        ClassId = Path.GetFileName(filePath)
					};
					dBtn.Clicked += BlockUnblockButton_Clicked;
					hSL.Children.Add(dBtn);
				}
			}

            vslMsg.Add(hSL);

            Label messageLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 10),
                    Text = msgDict["T"],
                    Style = _mediumLabelStyle,
                };
            vslMsg.Add(messageLabel);
            _bottomLabel = messageLabel;
        }

        catch (Exception)
        {
            string fileName = Path.GetFileName(filePath);
            Label messageLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 10),
                Text = AppResources.CouldNotProcessMessage + ": " + fileName,
                Style = _mediumLabelStyle
            };
            vslMsg.Add(messageLabel);
            _bottomLabel = messageLabel;
        }

        Vsl.Add(vslMsg);
	}

	async void SwipeRight(object? sender, SwipedEventArgs e)
	{
		await Shell.Current.Navigation.PopAsync(true); // go back to the chats page
	}

	async void ApproveButton_Clicked(object? sender, EventArgs e)
	{
		if (IsBusy)
			return;

		try
		{
			IsBusy = true;
			var btn = sender as Button;

			string groupFolder;
			int groId = _viewModel.Chat.ChaGroId;
            groupFolder = ChatsViewModel.GetGroupFolder(groId.ToString());
			string filePath = Path.Combine(groupFolder, btn.ClassId);

			Dictionary<string, string> msgDict;
			using (FileStream fs = File.OpenRead(filePath))
			{
				msgDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fs);
			}
			var message = await Info.NewMessage(_info);
			message.MesGroId = int.Parse(msgDict["M"]);
			message.MesFlag = string.Empty;
			message.MesSentTime = Message.ParseSentDateTime(msgDict["D"]);
			message.MesMemId = int.Parse(msgDict["O"]);

			message.MesModGroId = 0;
			message.MesText = msgDict["T"];
			if (!await message.Insert())
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			// delete the moderator page's message and refresh
			File.Delete(filePath);
			message.MesSeq = short.Parse(msgDict["S"]);
			message.MesGroId = groId = _viewModel.Chat.ChaGroId;
			if (!await message.Delete())
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

            await RebuildPage(buildDown);
		}
		catch (Exception ex)
		{
			await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
		}
		finally
		{
			IsBusy = false;
		}
	}

	async void BlockUnblockButton_Clicked(object? sender, EventArgs e)
	{
        if (IsBusy)
            return;
		try
		{
			IsBusy = true;
			var btn = sender as Button;

			string newFlag = string.Empty;
			if (btn.Text == AppResources.Block)
				newFlag = "B";

			string groupFolder;
			int groId = _viewModel.Chat.ChaGroId;
            groupFolder = ChatsViewModel.GetGroupFolder(groId.ToString());
			string filePath = Path.Combine(groupFolder, btn.ClassId);

			Dictionary<string, string> msgDict;
			using (FileStream fs = File.OpenRead(filePath))		// need to use the original message data
			{
				msgDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fs);
			}
			var message = await Info.NewMessage(_info);		// update the flag
			message.MesGroId = groId = _viewModel.Chat.ChaGroId;
			message.MesSentTime = Message.ParseSentDateTime(msgDict["D"]);
			message.MesSeq = short.Parse(msgDict["S"]);
			if (!await message.Fetch()) // need to retrieve the messages and member data
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			message.MesFlag = newFlag;
			var d = message.GetDict();			
			string messageText = JsonSerializer.Serialize(d);

			if (!await message.Update())
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			File.WriteAllText(filePath, messageText);
			await RebuildPage(buildDown);
		}
		catch (Exception ex)
		{
			await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
		}
		finally
		{
			IsBusy = false;
		}
	}

	async void DeleteButton_Clicked(object? sender, EventArgs e)
	{
		if (IsBusy)
			return;
		try
		{
			IsBusy = true;
			var btn = sender as Button;

			string groupFolder;
            groupFolder = ChatsViewModel.GetGroupFolder(_viewModel.Chat.ChaGroId.ToString());
			string filePath = Path.Combine(groupFolder, btn.ClassId);

			Dictionary<string, string> msgDict;
			using (FileStream fs = File.OpenRead(filePath))
			{
				msgDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fs);
			}

			var message = await Info.NewMessage(_info);
			message.MesGroId = int.Parse(msgDict["G"]);
			message.MesSentTime = Message.ParseSentDateTime(msgDict["D"]);
			message.MesSeq = short.Parse(msgDict["S"]);
			if (!await message.Fetch()) // for the _info data we need
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			File.Delete(filePath);


            message.MesFlag = "D";
			if (!await message.Update())
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			await RebuildPage(buildDown);
		}
		catch (Exception ex)
		{
			await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
		}
		finally
		{
			IsBusy = false;
		}
	}

	async void MessageDelete_Clicked(object? sender, EventArgs e)
	{
		if (IsBusy)
			return;
		try
		{
			IsBusy = true;
			var vsl = sender as VerticalStackLayout;

			// shade the message to be deleted to red
			var origColor = vsl.BackgroundColor;
			var color = origColor;	// just in case there is no red!!
			if (Application.Current.Resources.TryGetValue("Red", out object value))
			{
				color = (Color)value;
				vsl.BackgroundColor = color;
			}

			bool deleteIt = await Shell.Current.DisplayAlert(AppResources.DeleteThisMessage1, AppResources.DeleteThisMessage2,
			AppResources.Yes, AppResources.No);

			vsl.BackgroundColor = origColor;

			if (!deleteIt)
				return;

			string groupFolder;
            groupFolder = ChatsViewModel.GetGroupFolder(_viewModel.Chat.ChaGroId.ToString());
			string filePath = Path.Combine(groupFolder, vsl.ClassId);

			// read the message to get the seq and sent time 
			Dictionary<string, string> msgDict;
			using (FileStream fs = File.OpenRead(filePath))
			{
				msgDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(fs);
			}

			var message = await Info.NewMessage(_info);
			message.MesGroId = int.Parse(msgDict["G"]);
			message.MesSentTime = Message.ParseSentDateTime(msgDict["D"]);
			message.MesSeq = short.Parse(msgDict["S"]);
			if (!await message.Fetch()) // for the _info data we need
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			// delete our copy of the message
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			message.MesFlag = "D";
			if (!await message.Update())
			{
				await Shell.Current.DisplayAlert(AppResources.Error, message.ErrorMessage, AppResources.OK);
				return;
			}

			await RebuildPage(buildDown);

			// set a notification to everyone that the message is deleted
			// use the classId as it's the message to be purged.
			// we need the milliseconds as well to find the merged chat files.
            DateTime dt = DateTime.UtcNow;

            var purgeMsg = await Info.NewMessage(_info);
			purgeMsg.MesGroId = _viewModel.Chat.ChaGroId;
			purgeMsg.MesFlag = "P";
			purgeMsg.MesSentTime = dt;
			purgeMsg.MesMemId = _info.MyMemberData.MyMember.MemId;
            purgeMsg.MesModGroId = 0;
			purgeMsg.MesText = vsl.ClassId;	// original filename;
			if (!await purgeMsg.Insert()) 
			{
				await Shell.Current.DisplayAlert(AppResources.Error, purgeMsg.ErrorMessage, AppResources.OK);
			}
		}
		catch (Exception ex)
		{
			await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
		}
		finally
		{
			IsBusy = false;
		}
	}

	async void LeaveGroupClick(object? sender, EventArgs e)
	{
		if (IsBusy)
			return;

		try
		{
			IsBusy = true;

			if (!await Shell.Current.DisplayAlert(AppResources.Continue, AppResources.AreYouSureLeave,
				AppResources.Yes, AppResources.No))
				return;

			if (_info.MyMemberData.MyMember.MemAdult)
			{

				// this is a bit complicated!
				// chat/moderator/approvers groups only allow adults
				// you can leave a youth group only if there are at least two adults or
				// Mobile appdev rule: Two adults must be registered in Scoutbook as signed up in the unit or as parents or guardians.

				// count the adults in the group
				var countGroup = await Info.NewGroup(_info);
				await countGroup.Join(Constants.QueryJoins.CheckAdultCount, _viewModel.Chat.ChaGroId, null, null, null);
				int adultCount = 0;
				if (countGroup.QueryList != null && countGroup.QueryList.Count > 0)
				{
					adultCount = ((Group)countGroup.QueryList[0]).GroAdultCount - 1;
				}

				if (adultCount < _info.MyMemberData.MyUnit.UniAuditReq)
				{
					var amendedMessage = AppResources.ThisGroupWillBecome
						.Replace("adult", _info.MyMemberData.MyUnit.UniAuditReq.ToString() + " adult");
					if (!await Shell.Current.DisplayAlert(AppResources.Continue, amendedMessage,
										AppResources.Yes, AppResources.No))
						return;
				}
			}

			var gmDelete = await Info.NewGroupMember(_info);

			// an adult will delete all group members including himself
			// otherwise just one member, the user

			gmDelete.GrmMemId = _info.MyMemberData.MyMember.MemId;
			gmDelete.GrmGroId = _viewModel.Chat.ChaGroId;
			if (_info.MyMemberData.MyMember.MemAdult)
			{
				await gmDelete.Join(Constants.QueryJoins.DeleteGroupAdultMember, gmDelete.GrmGroId, gmDelete.GrmMemId, null, null);
			}
			else
			{
				await gmDelete.Delete();
			}

			if (gmDelete.ErrorMessage != string.Empty)
			{
                _jalsaLorService.LogToServer("Leave Group: " + gmDelete.GrmGroId + "-" + gmDelete.GrmMemId + " " + gmDelete.ErrorMessage, "LeaveGroupClick");
                await Shell.Current.DisplayAlert(AppResources.Error, gmDelete.ErrorMessage, AppResources.OK);
                return;
            }

            // back to chats page !!, refresh it!
            await _info.RefreshGroups();
            await Shell.Current.Navigation.PopAsync(true); // go back to the chats page
        }
		catch (Exception ex)
		{
			await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
		}
		finally
		{
			IsBusy = false;
		}
	}

	async void OnAttachClicked(object? sender, EventArgs e)
	{
		await Shell.Current.DisplayAlert(AppResources.SupportPlannedFor, AppResources.PhotosFilesCamera, AppResources.OK);
	}

    async void OnSendClicked(object? sender, EventArgs e)
    {
        if (IsBusy)
            return;
        try
        {
            IsBusy = true;

            // make sure we still have permission
            if (!_info.MyMemberData.MySendGroups.ContainsKey(_viewModel.Chat.ChaGroId))
            {
                ChatEntry.IsVisible = false;
                return; // user shouldn't see the send message control anyway
            }

            // make sure there is no profanity that we should send to chat master!
            var text = ProfanityFilter.CheckMessage(myChatMessage.Text);
            if (text != string.Empty)
            {
                await Shell.Current.DisplayAlert(AppResources.UnacceptableTextInMessage, text,
                    AppResources.OK);
                return;
            }

			// send this message.  Don't have the ChatViewModel send it since it may be in the background!
			await _info.SignalrStart(false);

            DateTime dt = DateTime.UtcNow;
			var secondsDt = new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, dt.Kind);

            var mm = await Info.NewMessage(_info);
			mm.MesGroId = _viewModel.Chat.ChaGroId;
			mm.MesFlag = string.Empty;
			mm.MesSentTime = secondsDt;
			mm.MesMemId = _info.MyMemberData.MyMember.MemId;
            mm.MesModGroId = 0;
			mm.MesText = myChatMessage.Text;
			if (_info.MyMemberData.MyMember.MemOnModeration
				&& _info.MyMemberData.MyUnit.UniGroModId != 0)
				{
				mm.MesModGroId = mm.MesGroId;	// keep track for moderators group
				mm.MesGroId = _info.MyMemberData.MyUnit.UniGroModId;	// use moderator group for insert
			}
			if (await mm.Insert())
			{
				myChatMessage.Text = string.Empty;
				myChatMessage.IsEnabled = false;	// recalculates the layout.
				myChatMessage.IsEnabled = true;
			}
			else if (mm.ErrorMessage.Contains("LessThan2Adults"))
			{
				await Shell.Current.DisplayAlert(AppResources.YouthProtectionRule, AppResources.LessThan2Adults, AppResources.OK);
			}
			else
			{
			    await Shell.Current.DisplayAlert(AppResources.Error, mm.ErrorMessage, AppResources.OK);
			}

			if (_info.MyMemberData.MyMember.MemOnModeration && !Preferences.Default.ContainsKey("JalsaLorModerated"))
			{
				Preferences.Default.Set("JalsaLorModerated", DateTime.Today);
			    await Shell.Current.DisplayAlert(AppResources.OnModeration,
				    AppResources.ModerationSend,
				    AppResources.OK);
			}
		}
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message, "OnSendClicked");
            await Shell.Current.DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
	}
	
	void ChatTextChanged(object? sender, TextChangedEventArgs e)
	{
		if (myChatMessage.Text.Length > 0) 
			sendButton.IsEnabled = true;
		else
			sendButton.IsEnabled = false;
	}

	DateTime lastSwipe = DateTime.MinValue;

	async void OnSwiped(object? sender, SwipedEventArgs e)
	{
		if (IsBusy)
			return;
		if (_buildInProgress)
            return;

        try
		{
			IsBusy = true;
			if (DateTime.Now < lastSwipe.AddSeconds(1))	// this keeps getting called for some reason!!
				return;

			lastSwipe = DateTime.Now;


			switch (e.Direction)
			{
				case SwipeDirection.Left:
					if (_info.MyMemberData.MySubscribeGroups.Count < 2)
						return;
					_info.MyMemberData.SwipeDirection = _info.MyMemberData.SwipeLeft;
					await Shell.Current.Navigation.PopAsync(true); // go back to the chats page
					break;
				case SwipeDirection.Right:
					await Shell.Current.Navigation.PopAsync(true); // go back to the chats page
					break;
				case SwipeDirection.Up:
					await RebuildPage(buildDown);
					break;
				case SwipeDirection.Down:
					await RebuildPage(buildUp);
                    await ChatScrollView.ScrollToAsync(0, 0, false);    // go to the top
                    break;
				}
		}
		finally
		{
			IsBusy = false;
		}
	}
}
