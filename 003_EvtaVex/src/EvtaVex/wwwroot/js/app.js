// The JS the shell and pages call through IJSRuntime (the host page's script).
window.setHtmlLang = lang => { document.documentElement.lang = lang || 'en'; };

// The device language of this host: the one the host page was served in, chosen from the browser's
// Accept-Language as the tab's circuit is (navigator.language may name another).
window.getBrowserLanguage = () => document.documentElement.lang;

// Right-click on a sidebar link: the menu offers "open in new window" for that route.
window.alsanexNavContext = (() => {
  let handler = null;
  return {
    subscribe(dotnetRef) {
      window.alsanexNavContext.unsubscribe();
      handler = e => {
        const link = e.target.closest && e.target.closest('.nav-scrollable a.nav-link');
        if (!link) return;
        e.preventDefault();
        const href = (link.getAttribute('href') || '').replace(/^\/+/, '');
        dotnetRef.invokeMethodAsync('OnNavLinkContextMenu', href, Math.round(e.clientX), Math.round(e.clientY));
      };
      document.addEventListener('contextmenu', handler);
    },
    unsubscribe() {
      if (handler) document.removeEventListener('contextmenu', handler);
      handler = null;
    }
  };
})();

window.alsanexMobileShell = {
  lockScroll(locked) { document.body.style.overflow = locked ? 'hidden' : ''; },
  back() { history.back(); }
};

window.downloadFileFromBytes = (fileName, bytes, contentType) => {
  const blob = new Blob([bytes], { type: contentType || 'application/octet-stream' });
  const url = URL.createObjectURL(blob);
  const a = document.createElement('a');
  a.href = url;
  a.download = fileName || 'download';
  document.body.appendChild(a);
  a.click();
  a.remove();
  setTimeout(() => URL.revokeObjectURL(url), 1000);
};

// Operations pages: the wide tables' top scrollbar, and the scan page's camera.

// #table-scroll-top mirrors the horizontal scroll of #table-scroll-main (RecordListView's wide table
// and the scan page's detail table). Installed once; the bar's width follows the table as it renders.
window.syncTableScroll = (() => {
  let installed = false;
  const byId = id => document.getElementById(id);
  const sizeTop = () => {
    const main = byId('table-scroll-main'), inner = byId('table-scroll-top-inner');
    if (main && inner && inner.style.width !== main.scrollWidth + 'px') inner.style.width = main.scrollWidth + 'px';
  };
  return () => {
    if (!installed) {
      installed = true;
      document.addEventListener('scroll', e => {
        const t = e.target;
        const other = t.id === 'table-scroll-top' ? byId('table-scroll-main') : t.id === 'table-scroll-main' ? byId('table-scroll-top') : null;
        if (other && other.scrollLeft !== t.scrollLeft) other.scrollLeft = t.scrollLeft;
      }, true);
      new MutationObserver(sizeTop).observe(document.body, { childList: true, subtree: true });
      window.addEventListener('resize', sizeTop);
    }
    sizeTop();
  };
})();

// The camera scanner of the BarcodeScanner component: Code 128 labels and QR codes, decoded with
// @zxing/library (the host page's /lib/@zxing/library/umd/index.min.js). Each read goes to the
// component's OnCodeScannedAsync; the page drops repeats of a label still held in view.
window.alsanexScan = (() => {
  let reader = null, stream = null;
  const track = () => stream && stream.getVideoTracks()[0];

  async function stop() {
    if (reader) { try { reader.reset(); } catch { } reader = null; }
    if (stream) { stream.getTracks().forEach(t => t.stop()); stream = null; }
  }

  async function start(video, dotnetRef) {
    await stop();
    if (!window.isSecureContext || !navigator.mediaDevices || !navigator.mediaDevices.getUserMedia) return { ok: false, error: 'insecure' };
    if (!window.ZXing) return { ok: false, error: 'nodecoder' };
    try {
      stream = await navigator.mediaDevices.getUserMedia({ audio: false, video: { facingMode: { ideal: 'environment' } } });
    } catch (e) {
      const name = e && e.name;
      return { ok: false, error: name === 'NotAllowedError' || name === 'SecurityError' ? 'denied'
        : name === 'NotFoundError' || name === 'OverconstrainedError' ? 'nocamera' : 'error' };
    }
    const hints = new Map();
    hints.set(ZXing.DecodeHintType.POSSIBLE_FORMATS, [ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.QR_CODE]);
    hints.set(ZXing.DecodeHintType.TRY_HARDER, true);
    reader = new ZXing.BrowserMultiFormatReader(hints, 250);
    reader.decodeFromStream(stream, video, result => {
      if (result) dotnetRef.invokeMethodAsync('OnCodeScannedAsync', result.getText());
    }).catch(() => { });
    return { ok: true };
  }

  async function torch(on) {
    const t = track();
    if (!t || !t.getCapabilities || !t.getCapabilities().torch) return false;
    try { await t.applyConstraints({ advanced: [{ torch: !!on }] }); return true; } catch { return false; }
  }

  function capabilities() {
    return {
      hasTorch: typeof MediaStreamTrack !== 'undefined' && 'getCapabilities' in MediaStreamTrack.prototype,
      coarsePointer: window.matchMedia('(pointer: coarse)').matches,
    };
  }

  // A short tone (high for a good read, low for a refused one) and a vibration where there is one.
  let audio = null;
  function feedback(ok) {
    try {
      audio = audio || new (window.AudioContext || window.webkitAudioContext)();
      const osc = audio.createOscillator(), gain = audio.createGain();
      osc.frequency.value = ok ? 1200 : 300;
      gain.gain.value = 0.1;
      osc.connect(gain).connect(audio.destination);
      osc.start();
      osc.stop(audio.currentTime + (ok ? 0.08 : 0.25));
    } catch { }
    if (navigator.vibrate) navigator.vibrate(ok ? 40 : [80, 60, 80]);
  }

  return { start, stop, torch, capabilities, feedback };
})();
