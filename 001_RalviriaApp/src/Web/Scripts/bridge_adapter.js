// The app's side of the page's Hotwire Native bridge: the page's messages go to the app in the
// envelope it reads, and the app's replies go back to the page's bridge.
(function () {
  var shell = window.__ralviriaShell;
  if (!shell) return;
  var adapter = {
    platform: "windows",
    supportedComponents: shell.config.components,
    supportsComponent: function (component) { return this.supportedComponents.indexOf(component) >= 0; },
    receive: function (message) { shell.post({ type: "bridge", message: message }); }
  };

  // The page's bridge announces itself once it has started; the adapter joins it then.
  document.addEventListener("web-bridge:ready", function () {
    window.HotwireNative.web.setAdapter(adapter);
  });

  // A reply meant for an earlier document is dropped.
  shell.bridge = {
    reply: function (message, doc) {
      if (doc === shell.doc && window.HotwireNative && window.HotwireNative.web) window.HotwireNative.web.receive(message);
    }
  };
})();
