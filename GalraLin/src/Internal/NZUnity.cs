/*
 * Keeps one NZUnity singleton that lazily owns a single NZLifecycleListener, and routes lifecycle
 * events to NZCore. Notify dispatches each event: Enable and Disable go to the async manager, and
 * Disable also closes the session. Update polls the async manager and then the heartbeat and ping
 * timers. The timers are static, so Start and Stop on any listener change the one shared pair, and
 * they are checked only while Update events keep arriving.
 */
using GalraLin.Common;

namespace GalraLin.Internal
{
    public class NZUnity
    {
        private static NZUnity _instance;
        private NZLifecycleListener _controller;
        //
        // [API] SDK 버전을 돌려줍니다.
        //
        private static string _sdkVersion = "2.0.0";

        public static string sdkVersion
        {
            get
            {
                return _sdkVersion;
            }
        }

        // Game Engine Controller를 싱글톤 개체로 구성해 게임 엔진 환경을 초기화합니다.
        public static NZUnity instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NZUnity();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Reading it creates the controller on first use, through CreateValrinorGameObject.
        /// </summary>
        public NZLifecycleListener controller
        {
            get
            {
                // Calling CreateValrinorGameObject first fills the field whenever it is still
                // empty, before it is returned.
                CreateValrinorGameObject();

                // 개체가 준비될때 까지 기다리기 위해 null을 반환할 수 있습니다.
                return _controller;
            }
            set
            {
                // Once a listener is held, later assignments, null included, are ignored.
                if (_controller != null)
                    return; // once initialized, remains on the scene.

                _controller = value;
            }
        }

        public bool CreateValrinorGameObject()
        {
            // Returns true whether or not it had to create the listener.
            if (_controller == null)
                controller = new NZLifecycleListener();
            return true;
        }
    }


    //
    // Life-cycle listener for Socket Session
    //
    public class NZLifecycleListener
    {
        /// <summary>
        /// A null timer means stopped. OnUpdate skips null timers, so StopPing and StopHeartbeat
        /// only need to drop the reference.
        /// </summary>
        private static NZTimer pingTimer { get; set; }
        private static NZTimer heartbeatTimer { get; set; }

        public static void Notify(NZLifecycleEvent e)
        {
            switch (e)
            {
                case NZLifecycleEvent.Enable:
                    OnEnable();
                    break;
                case NZLifecycleEvent.Disable:
                    OnDisable();
                    break;
                case NZLifecycleEvent.Update:
                    OnUpdate();
                    break;
                case NZLifecycleEvent.Quit:
                    OnDestroy();
                    break;
            }
        }

        private static void OnEnable()
        {
            NZCore.instance.asyncManager.OnEnable();
        }

        private static void OnDisable()
        {
            NZCore.instance.asyncManager.OnDisable();
            NZCore.instance.CloseSession(true);
        }

        private static void OnUpdate()
        {
            // Dispatch an action by the result code of higher priority.
            NZCore.instance.asyncManager.OnUpdate();

            // Timers
            if (heartbeatTimer != null && heartbeatTimer.isDone)
                OnHeartbeatTimer();

            if (pingTimer != null && pingTimer.isDone)
                OnPingTimer();
        }

        private static void OnDestroy()
        {
            NZDebug.Verbose("NZUnityController::OnDestroy()");
        }

        public void StartHeartbeat(float interval)
        {
            // Seconds become whole milliseconds by truncation: 2.5 gives 2500, and 0.0004 gives 0.
            heartbeatTimer = new NZTimer((int)(interval * 1000));
        }

        public void StopHeartbeat()
        {
            heartbeatTimer = null;
        }

        private static void OnHeartbeatTimer()
        {
            NZCore.instance.SendHeartbeat();
        }

        public void StartPing(float interval)
        {
            pingTimer = new NZTimer((int)(interval * 1000));
        }

        public void StopPing()
        {
            pingTimer = null;
        }

        private static void OnPingTimer()
        {
            NZCore.instance.SendPing();

            // Each ping tick goes to NZCore, and also to the game server session while
            // NZGameServerSession.isEnabled is true.
            if (NZGameServerSession.isEnabled)
                NZGameServerSession.instance.SendPing();
        }

        private void ProcessSessionMessage(string message)
        {

        }
    }
}
