using System;
using System.Collections.Generic;
using System.Linq;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.AIAssistant
{
	/// <summary>
	/// The assistant's window (no file declares the module, written from its entry point and ChatManager): the chats
	/// of the project to pick from, new, rename and delete, the picked chat's entries, and a query to send.
	/// </summary>
	[Module("AI Assistant", "Chats with the AI assistant, kept in the project")]
	public class AIAssistantModule : IProvideIDE, IDisposable, IShortcutContext
	{
		private static Window? ms_window;

		private readonly List<GMAIChat> m_chats = new List<GMAIChat>();
		private GMAIChat? m_chat;
		private ComboBox m_chatList = null!;
		private TextBox m_chatName = null!;
		private TextBox m_query = null!;
		private GUIBase m_entries = null!;

		public ModulePackage Package { get; private set; } = null!;

		/// <summary>The chats follow the project from the plugin's start.</summary>
		public static void PluginInitialised()
		{
			ChatManager.Initialise();
		}

		public static void Unload()
		{
			ChatManager.CancelCurrentRequest();
		}

		public void Initialise( ModulePackage _ide )
		{
			Package = _ide;
			if ( ms_window != null )
			{
				_ide.WindowManager.SetFocus( ms_window );
				PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
				return;
			}

			ms_window = _ide.WindowManager.CreateLayout( "AIAssistant" ).FirstOrDefault() as Window;
			if ( ms_window == null )
			{
				PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
				return;
			}

			m_chatList	= ms_window.FindGadget<ComboBox>( "chat_list" );
			m_chatName	= ms_window.FindGadget<TextBox>( "chat_name" );
			m_query		= ms_window.FindGadget<TextBox>( "query" );
			m_entries	= ms_window.FindGadget( "chat_entries" );

			m_chatList.OnValueChanged.DoEveryTime( _ => SelectChat( m_chatList.SelectedIndex >= 0 ? m_chats[m_chatList.SelectedIndex] : null ) );
			ms_window.FindGadget<Button>( "new_chat" ).OnButtonClick.DoEveryTime( () => SelectChat( ChatManager.CreateNewChat() ) );
			ms_window.FindGadget<Button>( "rename_chat" ).OnButtonClick.DoEveryTime( () =>
			{
				if ( m_chat != null )
					ChatManager.RenameChat( m_chat, m_chatName.Text );
			} );
			ms_window.FindGadget<Button>( "delete_chat" ).OnButtonClick.DoEveryTime( () =>
			{
				if ( m_chat != null )
				{
					ChatManager.DeleteChat( m_chat );
					SelectChat( null );
				}
			} );
			ms_window.FindGadget<Button>( "send" ).OnButtonClick.DoEveryTime( SendQuery );

			ChatManager.OnChatListChanged.DoEveryTime( ShowChatList );
			ChatManager.OnChatRenamed.DoEveryTime( OnChatRenamed );
			ChatManager.OnChatUpdated.DoEveryTime( OnChatUpdated );
			ms_window.OnDestroyed.DoEveryTime( _gadget =>
			{
				ChatManager.OnChatListChanged.Remove( ShowChatList );
				ChatManager.OnChatRenamed.Remove( OnChatRenamed );
				ChatManager.OnChatUpdated.Remove( OnChatUpdated );
				ms_window = null;
				PluginManager.ResourceEditorManager.DeactivateModule( GetType(), this );
			} );

			_ide.WindowManager.AddWindow( ms_window );
			ChatManager.Initialise();
			ChatManager.WhenChatsLoadedDo( ShowChatList );
		}

		private void OnChatRenamed( GMAIChat _chat ) => ShowChatList();

		private void OnChatUpdated( GMAIChat _chat, GMAIChatEntry _entry, bool _scrollToEnd )
		{
			if ( _chat == m_chat )
				ShowEntries();
		}

		/// <summary>Lists the chats by name; the picked one stays picked while it is listed.</summary>
		private void ShowChatList()
		{
			m_chats.Clear();
			m_chats.AddRange( ChatManager.GetAllChats() );
			m_chatList.RemoveAllItems( true );
			foreach ( var chat in m_chats )
				m_chatList.AddItem( new Label( chat.displayName ) );
			if ( m_chat != null && !m_chats.Contains( m_chat ) )
			{
				m_chat = null;
				m_chatName.Text = string.Empty;
				ShowEntries();
			}
			m_chatList.SelectionListBox.SelectSingleGadget( m_chat != null ? m_chatList.SelectionListBox.Items[m_chats.IndexOf( m_chat )] : null );
		}

		private void SelectChat( GMAIChat? _chat )
		{
			m_chat = _chat;
			ShowChatList();
			m_chatName.Text = _chat?.displayName ?? string.Empty;
			if ( _chat != null )
				ChatManager.LoadChatContent( _chat );
			ShowEntries();
		}

		/// <summary>The picked chat's entries, oldest first: each query and its response.</summary>
		private void ShowEntries()
		{
			foreach ( GUIBase gadget in m_entries.Gadgets.ToList() )
				gadget.Destroy();

			foreach ( GMAIChatEntry entry in ChatManager.GetChatEntries( m_chat!, eChatSort.NewLast, eChatFilter.CurrentUser ) )
			{
				m_entries.AddGadget( new Label { LayoutID = new LayoutID( "entry_query" ), Caption = entry.query } );
				m_entries.AddGadget( new Label { LayoutID = new LayoutID( "entry_response" ), Caption = entry.response ?? string.Empty } );
			}
		}

		/// <summary>Sends the query in the picked chat (a new chat named after the query when none is picked).</summary>
		private void SendQuery()
		{
			string query = m_query.Text;
			if ( !ChatManager.IsValidQuery( query ) )
				return;

			if ( m_chat == null )
				SelectChat( ChatManager.CreateNewChat( ChatManager.MakeInitialChatName( query ) ) );

			m_query.Text = string.Empty;
			ChatManager.SendQuery( query, m_chat!, ChatManager.ChatServices.FirstOrDefault()! );
		}

		public void Dispose()
		{
			GC.SuppressFinalize( this );
		}
	}

	/// <summary>
	/// Created once the IDE has loaded (no file declares the module, written from its entry point and ChatManager):
	/// after each project closes, ChatManager waits for the next project to load its chats.
	/// </summary>
	[Module("AI Assistant Welcome", "Keeps the assistant's chats with the open project")]
	public class AIAsstWelcomeModule : IProvideIDE, IDisposable, IShortcutContext
	{
		public ModulePackage Package { get; private set; } = null!;

		public void Initialise( ModulePackage _ide )
		{
			Package = _ide;
			ChatManager.Initialise();
			IDE.OnProjectClosed.DoEveryTime( ChatManager.Initialise );
		}

		public void Dispose()
		{
			GC.SuppressFinalize( this );
		}
	}
}
