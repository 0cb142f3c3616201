using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Service.Core.Interfaces.ProjectHelper;

namespace Service.ProjectHelper.PrismHelpers;

public abstract class PrismApplicationHelper : Prism.DryIoc.PrismApplication
{
    /// <summary>
    /// 중복 실행 방지를 위한 Mutex()
    /// </summary>
    private Mutex? _mutex;

    /// <summary>
    /// 모듈 리스트
    /// </summary>
    private readonly List<IModule> _modules = new();

    /// <summary>
    /// 의존성 모듈 등록
    /// </summary>
    /// <typeparam name="T">의존성 모듈</typeparam>
    /// <returns>Prism Application</returns>
    public PrismApplicationHelper AddInversionModule<T>()
        where T : IModule, new()
    {
        // 모듈 생성
        IModule module = new T();
        
        // 모듈 추가
        _modules.Add(module);

        // Returning this lets registrations be chained.
        return this;
    }

    /// <summary>
    /// View와 ViewModel의 의존성 주입
    /// </summary>
    /// <typeparam name="T">View와 ViewModel 의존성 주입기</typeparam>
    /// <returns>Prism Application</returns>
    public PrismApplicationHelper WireViewViewModel<T>()
        where T : IViewViewModelWire, new()
    {
        // Unlike modules, wiring runs immediately when this is called, not during catalog
        // configuration.
        T wire = new();
        wire.WireVVM();
        
        return this;
    }

    /// <summary>
    /// 모듈 초기화를 진행합니다.
    /// </summary>
    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
        // 모듈 초기화
        base.ConfigureModuleCatalog(moduleCatalog);

        foreach (IModule module in _modules)
        {
            // Only the type is passed, so the catalog does not receive the instance created in
            // AddInversionModule.
            moduleCatalog.AddModule(module.GetType());
        }
    }
    
    /// <summary>
    /// Splash Window 열기
    /// </summary>
    /// <typeparam name="SplashV">Splash View</typeparam>
    /// <typeparam name="SplashVM">스플래시 창 ViewModel</typeparam>
    public void InitSplashWindow<SplashV, SplashVM>()
        where SplashV : Window
        where SplashVM : ISplashViewModel
    {
        // 스플래시 창이 닫혀도 프로그램이 종료되지 않도록 OnExplicitShutdown으로 변경.
        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // 스플래시 창 리졸브
        SplashV sv = Container.Resolve<SplashV>();
        
        // 스플래시 창 데이터 바인딩
        SplashVM svm = Container.Resolve<SplashVM>();
        // The completion handler closes the splash through the dispatcher, so the event may come
        // from any thread; ShowDialog blocks until then.
        sv.DataContext = svm;

        // viewModel 이벤트 등록 (스플래시 종료 이벤트)
        svm.WindowLoadedCompleted += (sender, args) =>
            Application.Current.Dispatcher.Invoke(() => sv.Close());

        // 스플래시창 ShowDialog()
        sv.ShowDialog();
    }

    /// <summary>
    /// 다른 윈도우를 열고 그 윈도우의 데이터 바인딩 하는 객체를 반환합니다.
    /// </summary>
    /// <typeparam name="V">열 view</typeparam>
    /// <typeparam name="VM">열 view의 데이터 바인딩을 위한 컨텍스트</typeparam>
    /// <returns>VM</returns>
    public VM OpenWindowWithViewModel<V, VM>()
        where V : Window
    {
        V window = Container.Resolve<V>();
        VM vm = Container.Resolve<VM>();
        window.DataContext = vm;
        // Show is non-modal, so the view model is returned while the window stays open.
        window.Show();

        return vm;
    }

    /// <summary>
    /// 해당 형식의 윈도우를 닫기
    /// </summary>
    /// <typeparam name="V">윈도우 뷰 형식</typeparam>
    public void CloseAnotherWindow<V>()
        where V : Window
    {
        // SingleOrDefault throws if more than one open window is of type V; when none is open,
        // nothing is closed.
        Window? window = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x is V);
        window?.Close();
    }
    
    /// <summary>
    /// 프로그램이 실행중인지 확인합니다.
    /// </summary>
    public void CheckApplicationIsRunning(StartupEventArgs e, string applicationName)
    {
        try {
            // The mutex is kept in a field so it is not collected and released while the
            // application runs.
            _mutex = new Mutex(true, applicationName, out bool createdNew);
            if (createdNew)
            {
                // Prism startup runs only for the first instance.
                base.OnStartup(e);
            }
            else
            {
                MessageBox.Show("Application already started.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Application.Current.Shutdown();
            }
        }
        catch (Exception exForMutex) 
        {
            MessageBox.Show(exForMutex.Message + exForMutex.StackTrace, "Application Start Error.");
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// ThreadPool 쓰레드 최소 최대 등록
    /// </summary>
    public void SettingMinMaxThread()
    {
        // With 8 processors, min is 4 and max is 8; with 1 processor, min is raised from 0 to 1.
        int min = Environment.ProcessorCount / 2 == 0 ? 1 : Environment.ProcessorCount / 2;
        int max = Environment.ProcessorCount;
        ThreadPool.SetMinThreads(min, min);
        ThreadPool.SetMaxThreads(max, max);
    }
}
