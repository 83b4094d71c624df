// Hands the page's Turbo visit proposals to the app, which routes them, and carries out its
// answer: proceed with the visit in this page, or drop it because the app showed it elsewhere.
(function () {
  var shell = window.__ralviriaShell;
  if (!shell) return;
  var proposals = {}, next = 0, headers = null;

  // A form's reply headers travel with the visit its redirect proposes.
  addEventListener("turbo:submit-end", function (event) {
    var response = event.detail.fetchResponse && event.detail.fetchResponse.response;
    headers = {};
    if (response) response.headers.forEach(function (value, name) { headers[name] = value; });
  });

  function take(id, doc) {
    var proposal = doc === shell.doc ? proposals[id] : null;
    delete proposals[id];
    return proposal;
  }

  function attach() {
    var turbo = window.Turbo;
    if (shell.turbo || !turbo || !turbo.session) return;
    var adapter = turbo.session.adapter, propose = adapter.visitProposedToLocation;
    adapter.visitProposedToLocation = function (location, options) {
      options = options || {};
      var id = String(++next), message = { type: "visit", id: id, location: location.toString(), action: options.action || "advance" };
      proposals[id] = { location: location, options: options };
      if (options.response) {
        message.response = { status: options.response.statusCode, html: options.response.responseHTML, headers: headers || {} };
      }
      headers = null;
      shell.post(message);
    };
    shell.turbo = {
      proceed: function (id, action, doc) {
        var proposal = take(id, doc);
        if (!proposal) return;
        if (action) proposal.options.action = action;
        propose.call(adapter, proposal.location, proposal.options);
      },
      discard: take,
      visitLocation: function (url, options) { turbo.navigator.startVisit(url, undefined, options); },
      reload: function () { turbo.navigator.startVisit(location.href, undefined, { action: "replace" }); }
    };
  }

  document.addEventListener("DOMContentLoaded", attach);
  addEventListener("turbo:load", attach);
})();
