// The page's side of the app's keys, edits and focus.
(function () {
  var shell = window.__ralviriaShell;
  if (!shell) return;
  var config = shell.config, edited = false;

  function editing() {
    var element = document.activeElement;
    return !!element && (element.isContentEditable || /^(INPUT|TEXTAREA|SELECT)$/.test(element.tagName));
  }

  function matches(key, event) {
    return key.key === event.keyCode && key.ctrl === event.ctrlKey && key.shift === event.shiftKey && key.alt === event.altKey;
  }

  // The app's chords go to the app, but for those a focused field keeps for its editing; Save goes
  // to the page's form through the app.
  addEventListener("keydown", function (event) {
    if (matches(config.save, event)) {
      event.preventDefault();
      shell.post({ type: "save" });
      return;
    }
    var key = config.pageKeys.filter(function (candidate) { return matches(candidate, event); })[0];
    if (!key || (key.kept && editing())) return;
    event.preventDefault();
    shell.post({ type: "key", key: key.key, ctrl: key.ctrl, shift: key.shift, alt: key.alt });
  }, true);

  // An Escape the page left alone is the app's.
  addEventListener("keydown", function (event) {
    if (event.key === "Escape" && !event.defaultPrevented) shell.post({ type: "escape" });
  });

  // The first edit since the page was shown or saved tells the app there may be unsaved work.
  addEventListener("input", function () {
    if (edited) return;
    edited = true;
    shell.post({ type: "edited" });
  }, true);
  addEventListener("submit", function () { edited = false; }, true);
  addEventListener("turbo:load", function () { edited = false; });

  // A form the browser would post itself, Turbo not taking it, is held until the app has heard of
  // it, so the app can route its reply as a form's reply.
  var held = null;
  addEventListener("submit", function (event) {
    var form = event.target, submitter = event.submitter;
    if (event.defaultPrevented || String(form.method).toLowerCase() !== "post") return;
    event.preventDefault();
    if (submitter && submitter.name) {
      var input = document.createElement("input");
      input.type = "hidden";
      input.name = submitter.name;
      input.value = submitter.value;
      form.appendChild(input);
    }
    held = form;
    shell.post({ type: "submit" });
  });

  shell.hooks = {
    isDirty: function () { return edited; },
    focusFirstField: function () {
      var field = document.querySelector("[autofocus], textarea, input:not([type=hidden]), [contenteditable=true]");
      if (field) field.focus();
    },
    edit: function (command) { return document.execCommand(command); },
    submit: function () {
      if (held) HTMLFormElement.prototype.submit.call(held);
      held = null;
    }
  };
})();
