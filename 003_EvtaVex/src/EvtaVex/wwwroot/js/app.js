// The JS the shell and pages call through IJSRuntime (the host page's script).
window.setHtmlLang = lang => { document.documentElement.lang = lang || 'en'; };

window.getBrowserLanguage = () => navigator.language || (navigator.languages || [])[0] || 'en-US';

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
