using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Network.Container;
using Delta.Network.WebRequest;



namespace Delta.Ui.GameMenu {

	public class UiRTLog : SideTabMenu {

		[SerializeField] private UiRTLog.LogDisplayMode currentLogDisplayMode = UiRTLog.LogDisplayMode.Room;
		[SerializeField] GameObject originRTLogNode;	
		[SerializeField] GameObject originRTLogPopup;
		[SerializeField] private GameObject originRTLogMenu = null;
        [SerializeField] private GameObject originUnreadLog = null;	private GameObject unreadLog_ = null;

		[SerializeField] Transform tabParent;
		[SerializeField] UnityEngine.UI.ScrollRect scrollView;
		[SerializeField] Transform pulldownParent;
		[SerializeField] private UiLogTab pulldownTrigger = null;
		[SerializeField] UnityEngine.UI.Text roomName;
		[SerializeField] private GameObject functionSuppressionNotification;
		private bool m_OneLoadFlag = false;
		private int requestInitScrollViewCounter_ = 0;
		private bool requestInitScrollView_ = false;
		private int requestScrollTargetObjectCounter_ = 0;
		private GameObject requestScrollTargetObject_ = null;
		GameObject logParts = null;	// キャッチ時 3Dテキストバルーン生成
		RectTransform parentcanvas;
		public List<UiRTLog.LogSlotParts> logSlotParts = new List<UiRTLog.LogSlotParts>(100);
		private float fps = 60.0f;
		private static readonly string DEL_COMMENT_MESSAGE = "text_ui_custom_uirtlog_1_1";
        private static readonly string RESOURCE_PREFAB_LOGMENU_PATH = "Prefab/Menu/PileUp/LogMenu";

		public bool requestInitScrollView {
			set {
				requestInitScrollView_ = value;	// 初期化フラグを立てます
				// InitScrollView then runs in LateUpdate on two consecutive frames, so the snap to
				// the bottom is applied again after the layout has caught up with newly added
				// nodes.
				requestInitScrollViewCounter_ = (requestInitScrollView_ ? 2 : 0);	// 更新依頼をカウントします。（二分割されます）
			}
		}
		public GameObject requestScrollTargetObject {
			get { return requestScrollTargetObject_; }
			set {
				requestScrollTargetObject_ = value;	// オブジェクトの参照情報を保持します
				// Update waits this many frames before it scrolls to the object.
				requestScrollTargetObjectCounter_ = 4;	// 更新依頼をカウントします。
			}
		}
		private uint bitFlag = 0u;
        private List<UiRTLogNode> unreadLogNodes_ = null;
        private BadgeController unreadBadgeController_ = null;
        private bool forceCheckUnreadLog_ = false;	private float prevVerticalScrollbarValue_ = 0f;
		public void SetFlag( uint f ){ bitFlag = f; }
		public void OnFlag( uint f ){ bitFlag |= f; }	// ビットが立つ
		public void OffFlag( uint f ){ bitFlag &= ~f; }	// ビットを下げる
		/// <summary>
		/// True when any bit of f is set.
		/// </summary>
		public bool IsFlag( uint f ){ return ( bitFlag & f ) == 0 ? false : true; }
		public void ClearFlag(){ bitFlag = 0u; }
		private void Start() {
			if ( currentLogDisplayMode == UiRTLog.LogDisplayMode.Room ) {
				RTLogManager.Instance.OnAddRoomLogDeleg = CreateLogNode;
				RTLogManager.Instance.OnClearRoomLogDeleg = DeleteSlotNodeAll;
			} else if ( currentLogDisplayMode == UiRTLog.LogDisplayMode.Private ) {
                RTLogManager.Instance.OnAddPrivateLogDeleg = CreateLogNode;
                RTLogManager.Instance.OnClearPrivateLogDeleg = DeleteSlotNodeAll;
			}
			if ( roomName != null ) { roomName.text = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_uirtlog_2_1" ); }
			if( !parentcanvas ){ parentcanvas = GetRectCanvas(); }
			// Turns on bits 2 and 4, which IsDisplayIt reads as the comment and tip filters, so
			// both kinds show at startup.
			OnFlag( 2u + 4u );
		}

		private void Update(){
			// fps 計測用テスト実装
			fps = 1.0f / Time.deltaTime;
			if( this.gameObject.activeSelf == true && scrollView != null ){
				GameObject lastest = MainMenu.Instance.PileUp.toLastest;
				if( lastest != null ){
					// The jump-to-latest button shows only when the content is scrollable and the
					// view is not already at the bottom (a value below 0.01 is treated as the
					// bottom).
					if( scrollView.verticalScrollbar.size < 0.9999f && scrollView.verticalScrollbar.value >= 0.01f ){
						if( lastest.activeSelf != true ){ lastest.SetActive( true ); }
					} else {
						if( lastest.activeSelf == true ){ lastest.SetActive( false ); }
					}
				}
				if( requestScrollTargetObject != null && requestScrollTargetObjectCounter_ > 0 ) {
					if( --requestScrollTargetObjectCounter_ <= 0 ) {
						// コンテンツのビューポートは、現在の描画要素から割り出します。
						var vlg = scrollView.content.GetComponent<VerticalLayoutGroup>();
						var viewportRect = scrollView.viewport.GetComponent<RectTransform>().rect;
						float viewportHeight = viewportRect.height;	// スクロールバーに含まれる高さ（≒キャンパス高さ）

						// コンテンツオブジェクト（サイズ）
						//  Contentは全体を表示枠の高さで考えて、表示コンテンツ分サイズを持たせていて、
						//  一定の表示時間経過したあと sizeDelta を調整して溜ったログを圧縮しています。
						float contentHeight = scrollView.content.sizeDelta.y;

						// コンテンツとスクロールの対応
						float contentY = scrollView.content.offsetMax.y + viewportHeight;	// 内部コンテンツにおける Y 座標（表示域下端で0 ～ 1上端の高さ）

						// 指定のオブジェクト
						var targetRectTransform = requestScrollTargetObject.transform.GetComponent<RectTransform>();
						float targetHeight = targetRectTransform.rect.height;
						float targetPositionY = -targetRectTransform.anchoredPosition.y;	// （相対でなく絶対位置になるように）
						float targetCenterY = targetHeight / 2;	// 中央を考慮する
						float targetY = targetPositionY + targetHeight/2;

						// 見えない場合は見える位置になるように移動
						if( contentY < targetY ) {
							// The normalized fraction of the scrollable range needed to bring the
							// target's centre to the bottom edge of the viewport. For example,
							// content 1000, viewport 400 and target centre 700 give
							// (700-400)/(1000-400) = 0.5, so the position becomes 0.5.
							float turn = ( targetY - viewportHeight ) / ( contentHeight - viewportHeight );
							scrollView.verticalNormalizedPosition = 1f - turn;
						}
						requestScrollTargetObject = null;
						
					}
				}
				// Visibility is checked again only when the scrollbar has moved or OnEnable asked
				// for it, not on every frame.
				if( forceCheckUnreadLog_ || prevVerticalScrollbarValue_ != scrollView.verticalScrollbar.value ){ forceCheckUnreadLog_ = false;
					if( unreadBadgeController_ != null && unreadLogNodes_ != null && unreadLogNodes_.Count > 0 ) {
						var vlg = scrollView.content.GetComponent<VerticalLayoutGroup>();
						var viewportRect = scrollView.viewport.GetComponent<RectTransform>().rect;
						float viewportHeight = viewportRect.height;	// スクロールバーに含まれる高さ（≒キャンパス高さ）
						float contentY = scrollView.content.offsetMax.y;
						float contentB = contentY + viewportHeight;
						// Iterates backwards because visible nodes are removed from the list
						// during the loop.
						for( int i1 = unreadLogNodes_.Count-1; i1 >= 0; i1-- ) {
							var node = unreadLogNodes_[ i1 ];
							if( node == null ) { continue; }
							var transform = node.transform.parent.GetComponent<RectTransform>();
							float targetHeight = transform.rect.height;
							// Position of the slot's centre measured downward from the content
							// top, so it can be compared with the visible band from contentY to
							// contentB.
							float targetPositionY = -transform.anchoredPosition.y + targetHeight / 2;	// 中央を考慮する
							// A message counts as read once the centre of its slot is inside the
							// viewport.
							if( contentY < targetPositionY && targetPositionY < contentB ) {
								var ld = node.GetLogNodeData();
								if( !string.IsNullOrEmpty( ld.msg_uuid ) && unreadBadgeController_.Contains( ld.msg_uuid ) ) {
									unreadBadgeController_.Remove( ld.msg_uuid );
								}
								unreadLogNodes_.RemoveAt( i1 );
							}
						}
					}
				}
				prevVerticalScrollbarValue_ = scrollView.verticalScrollbar.value;
			}
		}

		private void LateUpdate() {
			if( requestInitScrollView_ && requestInitScrollViewCounter_ > 0 ) {
				if( --requestInitScrollViewCounter_ <= 0 ) {
					requestInitScrollView_ = false;
				}
				InitScrollView();
			}
		}

        private void OnEnable() {
			if( m_OneLoadFlag == false ) {
				// The existing room log is rebuilt only on the first enable; later entries arrive
				// through the delegates registered in Start.
				StartCoroutine( "CreateLogNodeListReduceLoad" );
				m_OneLoadFlag = true;
			}
			if( MainMenu.Instance.IsInitialized ) {
				if( currentLogDisplayMode == UiRTLog.LogDisplayMode.Room ) {
					string key = MainMenu.Instance.badgeManager.MakeKey( MainMenu.BadgeId.Open );
					unreadLogNodes_ = UpdateUnreadLog( key );
					unreadBadgeController_ = MainMenu.Instance.badgeManager.GetBadgeController( key );
					int chatUsageLevel = MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel();
					// A level of -1 hides the log and shows the suppression notice instead. Other
					// values outside 0 and 1 leave both objects as they were.
					if( chatUsageLevel == -1 ) {
						scrollView.gameObject.SetActive( false );
						functionSuppressionNotification.SetActive( true );
					} else if( chatUsageLevel == 0 || chatUsageLevel == 1) {
						scrollView.gameObject.SetActive( true );
						functionSuppressionNotification.SetActive( false );
						// Forces Update to check visibility on the next frame, even if the
						// scrollbar has not moved.
						forceCheckUnreadLog_ = true;
					}
				} else if( currentLogDisplayMode == UiRTLog.LogDisplayMode.Private ) {
					string key1 = MainMenu.Instance.badgeManager.MakeKey( SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.userUUID );
					unreadLogNodes_ = UpdateUnreadLog( key1, SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.userUUID );
					unreadBadgeController_ = MainMenu.Instance.badgeManager.GetBadgeController( key1 );
					forceCheckUnreadLog_ = true;
				}
			}
			// Names are refreshed only while the player is not inside a room. When the room
			// manager is missing, `?? true` also makes this return.
			if( SingletonMonoBehaviour<RoomInfoManager>.Instance?.IsEnteredRoom ?? true ) { return; }
			string roomUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomUuid;
			if ( string.IsNullOrEmpty( roomUuid ) ) { return; }
			var data = RoomUserListContainer.GetRequestData( roomUuid );
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest( "room/user_list", WebRequestManager.ReceiveType.Json, data, () => {
				RoomUserListResponse response = RoomUserListContainer.GetResponse( SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText );
				if ( response.__bas.result == "OK" ) {
					var user_list = new List<RoomUserinfo>( response.__dat.characterList );
					foreach( var parts in logSlotParts ) {
						// Every slot is compared with every player in the list, so a player's new
						// name is applied to all of that player's entries.
						for( int i1=0; i1 < user_list.Count; i1+=1 ) {
							var log_node_data = parts.logNode_.GetLogNodeData();
							if( user_list[ i1 ].characterUuid == log_node_data.character_uuid ) {
								log_node_data.account_name = user_list[ i1 ].name;
								switch( log_node_data.log_node_type ) {
									case UiRTLogNode.LogNodeType.SysLog:
										log_node_data.text = string.Format( Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_uirtlog_3_1" ), log_node_data.account_name );
										parts.logNode_.GetUISys().BodyOf.text = log_node_data.text;
										break;
									case UiRTLogNode.LogNodeType.Evolution:
										string str = log_node_data.text;	//テキスト全文
										string org_text = "に進化した！\n";	//分離元テキスト
										// Keeps the text up to the first space and appends the
										// refreshed name. When there is no space, the whole text
										// is kept.
										int lvplusutf8 = str.IndexOf(" ");	//分離地点(半角スペース)
										if (lvplusutf8 < 0)
										{
											lvplusutf8 = str.Length;
										}
										org_text = str.Substring(0, lvplusutf8);	// "名前"に進化した！<Sプラス記号 なし>分まで格納
										log_node_data.text = org_text + log_node_data.account_name + " が進化させました";
										break;
									case UiRTLogNode.LogNodeType.Comment: parts.logNode_.GetUIComment().UserNameText = RTLogManager.Instance.GetLogCommentName( log_node_data ); break;
									case UiRTLogNode.LogNodeType.Tip:     parts.logNode_.GetUITip().UserNameText.text = log_node_data.account_name; break;
								}
							}
						}	
					}
				} else {
					Debug.Log( "ルームプレイヤー情報取得に失敗:" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName );
				}
			});
        }

		public override void Initialize( string option = null ) {
			InitScrollView();
		}

		public void OnClickTab( UiColliderBase ui) {
		}

		public void ChangeStyleTabs( UiColliderSideTabButton.Type selectedType ) {
		}
		
		public void OnDisable() {
		}

		public MenuBase GetSideTab( UiColliderSideTabButton.Type type ) {
			return null;
		}

// ネットワーク回線から負荷を軽減(仮)
		private IEnumerator CreateLogNodeListReduceLoad() {
			// Clears any existing slots first so the rebuild from the manager does not duplicate
			// entries.
			DeleteSlotNodeAll();
			int coroutine_n = 5;
			int count = 0;
			for( int i1=0; i1<RTLogManager.Instance.GetRTLogCount( RTLogType.Room ); i1+=1 ) {
				if(fps < 60.0f)
				{
					coroutine_n = 1;
				}
				else
				{
					coroutine_n = 5;
				}
				CreateLogNode( RTLogManager.Instance.GetRTLogData( RTLogType.Room, i1 ) );
				// Yields after coroutine_n + 1 nodes: 6 per frame when fps is at least 60, and 2
				// per frame otherwise.
				if( ++count > coroutine_n ) {
					count = 0;
					yield return null;
				}
			}
		}
// タブ構造改修時の仮関数
		public void OnPressTab( LogTabFlag _tab, bool _enable ) {
			// The flag bit is the tab value itself, so the bits tested in IsDisplayIt must match
			// the LogTabFlag values.
			if( _enable ) { OnFlag( (uint)_tab ); } else { OffFlag( (uint)_tab ); }
			switch( _tab ) {
				case LogTabFlag.All:
					if(pulldownParent != null ){
						pulldownParent?.gameObject?.SetActive(_enable);
					}
					break;
				case LogTabFlag.Chat:
				case LogTabFlag.Tip:
					{
						ApplyLogSlotFilter();
					}
					break;
			}
		}
		public void SetLogDisplayMode( UiRTLog.LogDisplayMode mode ){
			this.currentLogDisplayMode = mode;
			ApplyLogSlotFilter();
		}

		public void Instantiate3DNode( string text ) {
		}


				//////////////////////////////
				// ログ操作

			// ログタブ テスト実装
		public void InitScrollView() {
			// Snaps the view to the bottom and treats every tracked unread message as read.
			if( scrollView != null ) { scrollView.verticalNormalizedPosition = 0.0f; MakeAllMessagesRead(); }
		}


		public void LogNodeAction_OnCatch( UiRTLogNode _node ) {
			if( originRTLogPopup != null ) {
				var tmp = GameObject.Instantiate( originRTLogPopup );
				UiLogPopup uiLogPopup = tmp != null ? tmp.GetComponent<UiLogPopup>() : null;
				if( uiLogPopup && _node ) {
					//コピーを作る
					uiLogPopup.CreateLogNodeClone( _node.gameObject );
					uiLogPopup.destroyAction_ = LogNodeAction_OnRelease;
					// The node stays covered until the popup calls LogNodeAction_OnRelease from
					// its destroy action.
					_node.ShowCoverNode( true );
					if(_node.GetComponent<UiRTLogNode>() != null){
						Instantiate3DNode( _node.GetComponent<UiRTLogNode>().GetLogNodeData().text );	// 3Dテキストバルーンを生成
					}
				}
			}
		}
		
		public void LogNodeAction_OnRelease( UiRTLogNode _node ) {
			if( _node ){ _node.ShowCoverNode( false ); }
		}

		public void LogNodeAction_OnEnable( UiRTLogNode _node ) {
			if( !_node ){ return; }
			var data = _node.GetLogNodeData();
			if( SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList( data.character_uuid ) ) {
				DeleteSlotNode( _node.transform.parent?.gameObject );
			}
		}

        private void DeleteSlotNodeAll() {
			if( scrollView == null || scrollView.content == null ) { Debug.LogWarning( "Failed to create dummy node. Not found scroll view. " ); return; }
			
			foreach( Transform child in scrollView.content ) {
				// Destroy is deferred until the end of the frame, so removing children inside this
				// loop does not disturb the enumeration.
				if( child && child.gameObject ) { Destroy( child.gameObject ); }
			}
			logSlotParts.Clear();
		}

        private void DeleteSlotNode( GameObject slotObject ) {
			if( slotObject != null){
				logSlotParts.RemoveAll( obj => obj.slotObject_ == slotObject );
				Destroy( slotObject );
			}
		}

		public void DeleteSlotNode( string msg_uuid ) {
			if( !string.IsNullOrEmpty( msg_uuid ) ) {
				foreach( var parts in logSlotParts ) {
					var log_node_data = parts.logNode_.GetLogNodeData();
					// Only the first entry with a matching id is changed. Clearing msg_uuid stops
					// the entry from matching again and keeps it out of unread tracking.
					if( log_node_data.msg_uuid == msg_uuid ) {
						log_node_data.text = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText( DEL_COMMENT_MESSAGE );
						log_node_data.msg_uuid = "";
						if( parts != null && parts.logNode_ != null && parts.logNode_.GetUIComment() != null && parts.logNode_.GetUIComment().BodyOf != null) {
							parts.logNode_.GetUIComment().BodyOf.text = log_node_data.text;
							parts.logNode_.GetUIComment().BodyOf.color = Color.red;
							var ui = parts?.logNode_?.GetUIComment()?.BodyOf?.transform?.parent?.gameObject?.GetComponent<UiColliderUnityEvent>();
							if( ui != null ) {
								// Removes the click actions from the deleted comment.
								ui.AllClearAction();
							}
						}
						break;
					}
				}
			}
		}

		public void CreateLogNode( RTLogData _logData ) {
			if( _logData == null ) {
				return;
			}
			// Entries from users on either block list are never created. LogNodeAction_OnEnable
			// also removes nodes whose sender is blocked later.
			if( SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.CheckBlockList( _logData.character_uuid ) ) {
				return;
			}
			if( SingletonMonoBehaviour<ReportManager>.Instance.IsExistBlockList( _logData.character_uuid ) ) {
				return;
			}
			// Behavior logs always register the sender in raisedHandsLog, even when no node is
			// created for them.
			if(_logData.systemLogtype == UiRTLogNode.SystemLogtype.Behavior)
			{
				if (!SingletonMonoBehaviour<Delta.Avatar.Animation.AnimationEventManager>.Instance.raisedHandsLog.ContainsKey(_logData.character_uuid))
				{
					SingletonMonoBehaviour<Delta.Avatar.Animation.AnimationEventManager>.Instance.raisedHandsLog.Add(_logData.character_uuid, new List<UiRTLogNode>());		//辞書登録
				}
				// For behavior logs, only a GUEST authority creates a visible node.
				if (SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority != IwSdk.Common.Constant.IW_AuthorityType.GUEST)
				{
					return;		//ゲスト以外ではシステムログ生成を抑制する
				}
			}
			CreateLogNode( CreateLogNodeData( _logData ) );
		}

		private bool CreateLogNode( UiRTLogNode.UiRTLogNodeData _logNodeData ) {
			if( originRTLogNode == null ) { Debug.LogWarning( "Failed to create log node. Not found origin node. " ); return false; }
			if( scrollView == null || scrollView.content == null ) { Debug.LogWarning( "Failed to create log node. Not found scroll view. " ); return false; }

			if( logParts == null ) {
				logParts = Resources.Load( "Prefab/Menu/PileUp/LogSlotParts" ) as GameObject;
				if( logParts == null ) {
					Debug.Log( "class: UiRTLog.cs CreateLogNode() The display object being loaded is not in the specified path" );
					return false;
				}
			}

			//スロットのオブジェクトを生成
			GameObject slotObject = Object.Instantiate( logParts, scrollView.content, false );
			if( slotObject != null ) {
				slotObject.name = LogPartsCheckActive.LOG_SLOT_PARTS_NAME_;
				slotObject.SetActive( true );
				//ログ表示ノードのオブジェクトを生成
				var logNode = Object.Instantiate( originRTLogNode, slotObject.transform, false )?.GetComponent<UiRTLogNode>();
				if( logNode ) {
					logNode.Initialize( _logNodeData );
					logNode.catchDelegate_ = LogNodeAction_OnCatch;
					logNode.enableDelegate_ = LogNodeAction_OnEnable;
				}
				//ログ溜りすぎ防止
				if( logSlotParts.Count >= logSlotParts.Capacity ) {
					Destroy( logSlotParts[ 0 ].slotObject_ );
					logSlotParts.RemoveAt( 0 );
				}
				// The slot is created even when the current filter hides it, so that a later tab
				// change can show it again through ApplyLogSlotFilter.
				slotObject.SetActive( IsDisplayIt( _logNodeData ) );
				logSlotParts.Add( new UiRTLog.LogSlotParts( slotObject, logNode ) );
				// While the panel is closed, new messages are counted as unread on the open-chat
				// badge. An entry without msg_uuid adds its null id.
				if( !this.gameObject.activeInHierarchy ){
						// 開いていない場合は、バッジに通知を追加します
					string key = MainMenu.Instance.badgeManager.MakeKey( MainMenu.BadgeId.Open );
					BadgeController badgeController = MainMenu.Instance.badgeManager.GetBadgeController(key);
					if(badgeController != null){
						badgeController.Add(_logNodeData.msg_uuid);
					}
				}
				if( this.gameObject.activeInHierarchy ){
					GameObject lastest = MainMenu.Instance?.PileUp?.toLastest;
					// A hidden jump-to-latest button means the view was at the bottom, so it stays
					// pinned there as new entries arrive.
					if( lastest != null && !lastest.activeSelf ){ requestInitScrollView = true; }
				}
				string character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
				// The player's own messages always scroll the view to the bottom.
				if( _logNodeData.character_uuid == character_uuid ) { requestInitScrollView = true; }
				return true;
			}

			return false;
		}

		/// <summary>
		/// Private mode applies no log_type check here; only the comment and tip flags filter it.
		/// </summary>
		private bool IsDisplayIt( UiRTLogNode.UiRTLogNodeData _logNodeData ){
			if( this.currentLogDisplayMode == UiRTLog.LogDisplayMode.Room ){
				if( _logNodeData.dat_ == null || _logNodeData.dat_.log_type != RTLogType.Room ){ return false; }
			} else if( this.currentLogDisplayMode == UiRTLog.LogDisplayMode.Club ){
				if( _logNodeData.dat_ == null || _logNodeData.dat_.log_type != RTLogType.Guild ){ return false; }
			} else if( this.currentLogDisplayMode == UiRTLog.LogDisplayMode.Contact ){
				// Contact mode shows only room logs that have b_value set.
				if( _logNodeData.dat_ == null || _logNodeData.dat_.log_type != RTLogType.Room || !_logNodeData.dat_.b_value ){ return false; }
			}
			if( _logNodeData.log_node_type == UiRTLogNode.LogNodeType.Comment && !IsFlag( 2u ) ){ return false; }
			if( _logNodeData.log_node_type == UiRTLogNode.LogNodeType.Tip     && !IsFlag( 4u ) ){ return false; }
			return true;
		}

		public void ApplyLogSlotFilter() {
			if( logSlotParts.Count > 0 ) {
				foreach( var parts in logSlotParts ) {
					var slot = parts?.slotObject_;
					var node = parts?.logNode_;
					if( slot != null && node != null ) {
						slot.SetActive( IsDisplayIt( node.GetLogNodeData() ) );
					}
				}
			}
		}

        public static GameObject CreateUILogMenu( Vector3 pos ) {
            return Object.Instantiate( Resources.Load< GameObject >( RESOURCE_PREFAB_LOGMENU_PATH ), pos, Quaternion.identity );
        }

		private UiRTLogNode.UiRTLogNodeData CreateLogNodeData( RTLogData _log ) {
		    UiRTLogNode.UiRTLogNodeData logNodeData;
		    // Maps nearcast_type to a node kind. Any type not listed here becomes a Dummy node
		    // with placeholder text.
		    if( _log.nearcast_type == 963 ) {
		        logNodeData = CreateCommentLogNodeData( _log );
		    } else if( _log.nearcast_type == 956 ) {
		        logNodeData = CreateTipLogNodeData( _log );
		    } else if( _log.nearcast_type == 0 ) {
		        logNodeData = CreateEntranceLogNodeData( _log );
		    } else if( _log.nearcast_type == 10000 ) {
		        logNodeData = CreateEvolutionLogNodeData( _log );
		    } else if( _log.nearcast_type == 974 ) { // プライベートボイスチャット申請状態のログ
		        logNodeData = CreatePrivateVoiceChatSysLogNodeData( _log );
		    } else if( _log.nearcast_type == 977 ) {
		        logNodeData = CreateProfileTradeSendSysLogNodeData( _log, UiRTLogNode.LogNodeType.ProfileTradeSend );
		    } else if( _log.nearcast_type == 978 ) {
		        logNodeData = CreateProfileTradeSendSysLogNodeData( _log, UiRTLogNode.LogNodeType.ProfileTradeRecv );
		    } else {
		        logNodeData = CreateDummyLogNodeData();
		    }
		    return logNodeData;
		}

		private UiRTLogNode.LogNodeColorType GetLogNodeColorType( RTLogData _logData ){
			if( _logData != null ){
				if( _logData.log_type == RTLogType.Room ){
					if( _logData.b_value ){
						return UiRTLogNode.LogNodeColorType.Contact;
					} else if( SingletonMonoBehaviour<UserInfoManager>.getInstance?.UserInfo is UserInfomation userInfo && userInfo.IsCast( _logData.character_id ) ){
						return UiRTLogNode.LogNodeColorType.Cast;
					}
				} else if( _logData.log_type == RTLogType.Guild ){
					return UiRTLogNode.LogNodeColorType.Culb;
				}
			}
			return UiRTLogNode.LogNodeColorType.Normal;
		}

		private UiRTLogNode.UiRTLogNodeData CreateEntranceLogNodeData( RTLogData _log ) {
			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = _log.GetID();
			logNodeData.log_data_type = _log.nearcast_type;
			logNodeData.log_node_type = UiRTLogNode.LogNodeType.SysLog;
			logNodeData.color_typ = GetLogNodeColorType( _log );
			logNodeData.msg_uuid = null;
			logNodeData.character_uuid = _log.character_uuid;
			logNodeData.account_name = _log.GetAccountName();
			logNodeData.text = string.Format( Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText( "text_ui_custom_uirtlog_3_1" ), _log.GetAccountName() );
			logNodeData.thumbnail_1 = "";
			logNodeData.thumbnail_2 = "";
			logNodeData.recvGameUnixTime = _log.recvGameUnixTime;
			logNodeData.isSystemMessage = _log.isSystemMessage;
			logNodeData.systemLogtype = _log.systemLogtype;
			// ClearDat is called before _log is stored in dat_; the payload has already been read
			// by this point where it is needed.
			_log.ClearDat();
			logNodeData.dat_ = _log;
			return logNodeData;
		}

		private UiRTLogNode.UiRTLogNodeData CreateEvolutionLogNodeData( RTLogData _log ) {
			string text = string.Empty;
			int nearCastType = 0;
			int id = 0;
			// Only the level id written back by this call is used in the text.
			MunObjSync.RpcGet_CastLevelUp( _log.dat, 0u, ref text, ref nearCastType, ref id );

			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = _log.GetID();
			logNodeData.log_data_type = _log.nearcast_type;
			logNodeData.log_node_type = UiRTLogNode.LogNodeType.Evolution;
			logNodeData.color_typ = GetLogNodeColorType( _log );
			logNodeData.msg_uuid = null;
			logNodeData.character_uuid = _log.character_uuid;
			logNodeData.account_name = _log.GetAccountName();
			logNodeData.text = _log.s_value + "がLv." + id.ToString() + "に進化した！\n" + _log.GetAccountName() + " が進化させました";
			logNodeData.thumbnail_1 = "";
			logNodeData.thumbnail_2 = "";
			logNodeData.recvGameUnixTime = _log.recvGameUnixTime;
			logNodeData.isSystemMessage = _log.isSystemMessage;
			logNodeData.systemLogtype = _log.systemLogtype;
			_log.ClearDat();
			logNodeData.dat_ = _log;
			return logNodeData;
		}

		private UiRTLogNode.UiRTLogNodeData CreateCommentLogNodeData( RTLogData _log ) {
			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = _log.GetID();
			logNodeData.log_data_type = _log.nearcast_type;
			logNodeData.log_node_type = UiRTLogNode.LogNodeType.Comment;
			logNodeData.color_typ = GetLogNodeColorType( _log );
			logNodeData.msg_uuid = _log.msg_uuid;
			logNodeData.character_uuid = _log.character_uuid;
			logNodeData.account_name = _log.GetAccountName();
			logNodeData.text = _log.msg;
			logNodeData.thumbnail_1 = "";
			logNodeData.thumbnail_2 = "";
			logNodeData.recvGameUnixTime = _log.recvGameUnixTime;
			logNodeData.isSystemMessage = _log.isSystemMessage;
			logNodeData.systemLogtype = _log.systemLogtype;
			_log.ClearDat();
			logNodeData.dat_ = _log;
			return logNodeData;
		}

		private UiRTLogNode.UiRTLogNodeData CreateTipLogNodeData( RTLogData _log ) {
			int item_id = 0;
			string item_name = null;
			string item_thumbnail_1 = null;
			Vector3 destination = new Vector3();
			Vector3 start_point = new Vector3();
			MunObjSync.RpcGet_TipEffect( _log.dat, 0u, ref item_id, ref item_name, ref item_thumbnail_1, ref destination, ref start_point );

			var itemRecord = Singleton<Network.Master.InventoryMasterManager>.Instance.GetItemMaster( item_id );
			// Uses an empty record when the item is unknown, so building the text does not fail on
			// a null record.
			if( itemRecord == null ) { itemRecord = new Delta.Network.Master.ItemRecord(); }

			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = _log.GetID();
			logNodeData.log_data_type = _log.nearcast_type;
			logNodeData.log_node_type = UiRTLogNode.LogNodeType.Tip;
			logNodeData.color_typ = GetLogNodeColorType( _log );
			logNodeData.msg_uuid = null;
			logNodeData.character_uuid = _log.character_uuid;
			logNodeData.account_name = _log.GetAccountName();
			logNodeData.text = itemRecord.name + "\n" + _log.GetTargetAccountName() + "\n" + itemRecord.value.ToString();
			logNodeData.thumbnail_1 = "";
			logNodeData.thumbnail_2 = "";
			logNodeData.recvGameUnixTime = _log.recvGameUnixTime;
			logNodeData.isSystemMessage = _log.isSystemMessage;
			logNodeData.systemLogtype = _log.systemLogtype;
			_log.ClearDat();
			logNodeData.dat_ = _log;
			return logNodeData;
		}

		private UiRTLogNode.UiRTLogNodeData CreateDummyLogNodeData() {
			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = 0;
			logNodeData.log_data_type = 0;
			logNodeData.log_node_type = UiRTLogNode.LogNodeType.Dummy;
			logNodeData.color_typ = GetLogNodeColorType( null );
			logNodeData.msg_uuid = null;
			logNodeData.character_uuid = "0";
			logNodeData.account_name = "sample";
			logNodeData.text = "sample";
			logNodeData.thumbnail_1 = "sample";
			logNodeData.thumbnail_2 = "sample";
			logNodeData.recvGameUnixTime = 0;
			logNodeData.isSystemMessage = false;
			logNodeData.systemLogtype = UiRTLogNode.SystemLogtype.None;
			logNodeData.dat_ = null;
			return logNodeData;
		}

		private UiRTLogNode.UiRTLogNodeData CreatePrivateVoiceChatSysLogNodeData( RTLogData _log ) {
			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = _log.GetID();
			logNodeData.log_data_type = _log.nearcast_type;
			logNodeData.log_node_type = UiRTLogNode.LogNodeType.PrivateVoiceChat;
			logNodeData.color_typ = GetLogNodeColorType( _log );
			logNodeData.msg_uuid = null;
			logNodeData.character_uuid = _log.character_uuid;
			logNodeData.account_name = _log.GetAccountName();
			logNodeData.text = _log.msg;
			logNodeData.thumbnail_1 = "";
			logNodeData.thumbnail_2 = "";
			logNodeData.recvGameUnixTime = _log.recvGameUnixTime;
			logNodeData.isSystemMessage = _log.isSystemMessage;
			logNodeData.systemLogtype = _log.systemLogtype;
			_log.ClearDat();
			logNodeData.dat_ = _log;
			return logNodeData;
		}

		private UiRTLogNode.UiRTLogNodeData CreateProfileTradeSendSysLogNodeData( RTLogData _log, UiRTLogNode.LogNodeType nodetype ) {
			UiRTLogNode.UiRTLogNodeData logNodeData;
			logNodeData.log_id = _log.GetID();
			logNodeData.log_data_type = _log.nearcast_type;
			logNodeData.log_node_type = nodetype;
			logNodeData.color_typ = GetLogNodeColorType( _log );
			logNodeData.msg_uuid = null;
			logNodeData.character_uuid = _log.character_uuid;
			logNodeData.account_name = _log.GetAccountName();
			logNodeData.text = _log.msg;
			logNodeData.thumbnail_1 = "";
			logNodeData.thumbnail_2 = "";
			logNodeData.recvGameUnixTime = _log.recvGameUnixTime;
			logNodeData.isSystemMessage = _log.isSystemMessage;
			logNodeData.systemLogtype = _log.systemLogtype;
			_log.ClearDat();
			logNodeData.dat_ = _log;
			return logNodeData;
		}


        private RectTransform GetRectCanvas() {
            RectTransform rectTransform = GetComponent< RectTransform >();
            // Walks up to the topmost ancestor that still has a RectTransform.
            while( rectTransform.parent != null && rectTransform.parent.GetComponent<RectTransform>() != null ) {
                rectTransform = rectTransform.parent.GetComponent<RectTransform>();
            }
            return rectTransform;
        }


        public List< UiRTLogNode > UpdateUnreadLog( string key, string character_uuid = null ) {
            bool init = false;

            //未読バーが表示されている場合は削除する
            if( unreadLog_ != null ) {
                // Removing the old unread bar while the view is at the bottom asks for a
                // re-scroll, because deleting the bar shifts the content.
                Object.Destroy( unreadLog_ );
				// 未読バーを消し去るとき、スクロールが画面内の一番下にあれば、スクロールを最下部に移す必要があります
				unreadLog_ = null;
				if( scrollView != null && scrollView.verticalNormalizedPosition <= 0 ) {
					init = true;
				}
            }

            var unreadLogNodes = new List<UiRTLogNode>();
			if( scrollView != null && scrollView.content != null ) {
				var badge = MainMenu.Instance.badgeManager.GetBadgeController( key );
				if( badge != null && 0 < badge.keys.Count ) {
					// Scans from the newest child toward older ones and collects unread messages
					// until it reaches the first message that has already been read.
					for( int i1 = scrollView.content.childCount - 1; i1 >= 0; i1-- ) {
						var trans = scrollView.content.GetChild( i1 );
						if( trans != null ) {
							var logNode = trans.GetComponentInChildren<UiRTLogNode>();
							if( logNode != null ) {
								var data = logNode.GetLogNodeData();
								// When character_uuid is given, only that user's messages count,
								// as in a private chat.
								if( string.IsNullOrEmpty( character_uuid ) || data.character_uuid == character_uuid ) {
									if( !string.IsNullOrEmpty( data.msg_uuid ) ) {
										if( badge.Contains( data.msg_uuid ) ) {
											unreadLogNodes.Add( logNode );
										} else if( 0 < unreadLogNodes.Count ) {
											//未読バーを生成し直す
											unreadLog_ = Object.Instantiate( originUnreadLog, scrollView.content, false );
											// The bar is placed just after the newest read
											// message, above the unread run. Placing the bar
											// cancels the re-scroll so the bar stays in view.
											unreadLog_.transform.SetSiblingIndex( GetUnReadSiblingIndex( i1+1 ) ); init = false;
											break;
										}
									}
								}
							}
						}
					}
					//未読が1件のみの場合は未読バーを生成する
					if( unreadLogNodes.Count == 1 && unreadLog_ == null ) {
						unreadLog_ = Object.Instantiate( originUnreadLog, scrollView.content, false );
						unreadLog_.transform.SetSiblingIndex( GetUnReadSiblingIndex( 0 ) ); init = false;
					}
				}
			}
			if( init ) { requestInitScrollView = true; }

			return unreadLogNodes;
		}

        private int GetUnReadSiblingIndex( int contentno ) {
			string loginUserUUID = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			if( !string.IsNullOrEmpty( loginUserUUID ) ) { // ログインユーザがいればユーザのログを飛ばしてみる			
				// Moves the bar index past nodes posted by the logged-in user; without a login
				// uuid the index is returned unchanged.
				for( int i1 = contentno; i1 < scrollView.content.childCount; i1+=1 ) { // ヒット対象がなければそのままでよいのでコストがしてリスク低い
					var log = scrollView?.content?.GetChild( contentno )?.GetComponentInChildren< UiRTLogNode >();
					if( log != null ) {
						string character_uuid = log?.GetLogNodeData().character_uuid ?? "";
						if( !string.IsNullOrEmpty( character_uuid ) ) {
							if( character_uuid == loginUserUUID ) {
								contentno += 1;
							}
						}
					}
				}
			}
            return contentno;
        }

        private void MakeAllMessagesRead() {
            if( unreadLogNodes_ != null ) {
                // Iterates backwards because entries are removed during the loop. Null entries
                // stay in the list.
                for( int i1 = unreadLogNodes_.Count - 1; i1 >= 0; i1-- ) {
                    var logNode = unreadLogNodes_[ i1 ];
                    if( logNode != null ) {
                        var data = logNode.GetLogNodeData();
                        // Removes the ids from the badge as well as from the list, so the badge
                        // count matches what has been shown.
                        if( !string.IsNullOrEmpty( data.msg_uuid ) && unreadBadgeController_.Contains( data.msg_uuid ) ) {
                            unreadBadgeController_.Remove( data.msg_uuid );
                        }
                        unreadLogNodes_.RemoveAt( i1 );
                    }
                }
            }
        }

		//////////////////////////////////////////////////////////
		// 内部クラス
		[System.Serializable]
		public enum LogDisplayMode {
			Room = 1,
			Club = 2,
			Private = 3,
			Contact = 4
		}	// LogDisplayMode

		/// <summary>
		/// Pairs a slot object with its log node so both can be filtered, renamed or destroyed
		/// together.
		/// </summary>
		public class LogSlotParts {
			public GameObject slotObject_;
			public UiRTLogNode logNode_;

			public LogSlotParts( GameObject _so, UiRTLogNode _ln ) {
				slotObject_ = _so;
				logNode_ = _ln;
			}
		}	// LogSlotParts
	}	// UiRTLog
}	// Delta.Ui.GameMenu
