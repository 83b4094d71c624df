/*
 * Exercises the bridge between a page and the app: an envelope string is parsed into a message,
 * each component's parser takes only its own component and event and reads its data strictly, and
 * the replies checked here echo the message's id, component and event. Received builds every
 * message the way a page posts it, always with id 7, so replies can be matched against it. The
 * last test shows how a reply is wrapped into a script for the page.
 */
using System.Text.Json;
using Ralviria.Core.Bridge;

namespace Ralviria.Core.Tests;

public class BridgeTests
{
    /// <summary>The message a page posts, read as the App reads a web message's string.</summary>
    private static BridgeMessage Received(string component, string @event, string data = "{}") =>
        WebMessageEnvelope.Parse($$$"""{"type":"bridge","message":{"id":"7","component":"{{{component}}}","event":"{{{@event}}}","data":{{{data}}}}}""")!.Bridge!;

    /// <summary>
    /// Reads a reply string back as JSON so its fields can be checked one by one.
    /// </summary>
    private static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

    [Fact]
    public void An_envelope_reaches_the_clipboard_and_is_answered()
    {
        // The data holds text plus a metadata url; the copy keeps only the text, and the url is
        // read through MetadataUrl.
        var message = Received("clipboard", "copy", """{"text":"hello","metadata":{"url":"https://ralviria.com/notes/1"}}""");

        Assert.Equal(new ClipboardCopy("hello"), ClipboardCopy.From(message));
        Assert.Equal(new Uri("https://ralviria.com/notes/1"), message.MetadataUrl);
        var reply = Json(ClipboardCopy.Copied(message));
        // The reply echoes id 7, the component and the event, with an object as data.
        Assert.Equal(("7", "clipboard", "copy", JsonValueKind.Object),
            (reply.GetProperty("id").GetString(), reply.GetProperty("component").GetString(), reply.GetProperty("event").GetString(), reply.GetProperty("data").ValueKind));
    }

    [Fact]
    public void Nav_button_items_keep_page_order_and_a_pick_answers_with_its_index()
    {
        // The items mix a bare number, an explicit index, a relative url and a string where a flag
        // is expected.
        var message = Received("nav-button", "connect", """
            {"items":[1,{"title":"Share","icon":"share","index":4,"url":"https://ralviria.com/notes/1/share"},
                      {"title":"Delete","destructive":true,"url":"notes/1"},{"destructive":"true"}]}
            """);

        var items = NavButtonConnect.From(message)!.Items;

        // The number is dropped; an item without an index takes its place among the kept objects,
        // so Delete is 1 and the last 2, while Share keeps its 4. A relative url becomes null, and
        // the string "true" is no flag, so the last item is not destructive and has an empty
        // title.
        Assert.Equal(
            [new NavButtonItem("Share", "share", false, new Uri("https://ralviria.com/notes/1/share"), 4),
             new NavButtonItem("Delete", null, true, null, 1), new NavButtonItem("", null, false, null, 2)],
            items);
        // A pick is answered with the connect event and the picked index in data.
        var reply = Json(NavButtonConnect.Select(message, 4));
        Assert.Equal(("connect", 4), (reply.GetProperty("event").GetString(), reply.GetProperty("data").GetProperty("index").GetInt32()));
        // Items given as an object rather than an array give an empty list, not a null result.
        Assert.Empty(NavButtonConnect.From(Received("nav-button", "connect", """{"items":{}}"""))!.Items);
    }

    [Fact]
    public void A_form_submit_connect_names_its_button_and_is_answered_with_submit()
    {
        var message = Received("form-submit", "connect", """{"title":"Save note"}""");

        Assert.Equal("Save note", FormSubmitConnect.From(message)?.Title);
        // The answer to a connect carries the submit event.
        Assert.Equal("submit", Json(FormSubmitConnect.Submit(message)).GetProperty("event").GetString());
        // Without a title in data the button falls back to Save.
        Assert.Equal("Save", FormSubmitConnect.From(Received("form-submit", "connect"))?.Title);
    }

    [Fact]
    public void Share_preview_and_chat_jump_need_an_absolute_link()
    {
        // An absolute url without a title gives an empty title.
        Assert.Equal(new ShareSheetShare(new Uri("https://ralviria.com/notes/1"), ""),
            ShareSheetShare.From(Received("share-sheet", "share", """{"url":"https://ralviria.com/notes/1"}""")));
        // A relative url refuses the whole share, even with a title present.
        Assert.Null(ShareSheetShare.From(Received("share-sheet", "share", """{"url":"notes/1","title":"x"}""")));
        Assert.Equal(new LinkPreviewRequest(new Uri("https://example.com/a")),
            LinkPreviewRequest.From(Received("link-preview", "preview", """{"url":"https://example.com/a"}""")));
        // A preview request without a url gives null.
        Assert.Null(LinkPreviewRequest.From(Received("link-preview", "preview")));
        // Plain http is accepted and the fragment is kept.
        Assert.Equal(new ChatJumpOpen(new Uri("http://ralviria.com/chats/2#m5")),
            ChatJumpOpen.From(Received("chat-jump", "open", """{"url":"http://ralviria.com/chats/2#m5"}""")));
        // A javascript: link is refused as well.
        Assert.Null(ChatJumpOpen.From(Received("chat-jump", "open", """{"url":"javascript:alert(1)"}""")));
    }

    [Fact]
    public void Auth_and_tab_badge_read_only_what_they_are_sent()
    {
        Assert.Equal(new AuthConnect(true, "https://ralviria.com/settings"),
            AuthConnect.From(Received("auth", "connect", """{"authenticated":true,"location":"https://ralviria.com/settings"}""")));
        // A flag sent as the string "true" reads false, and an absent location stays null.
        Assert.Equal(new AuthConnect(false, null), AuthConnect.From(Received("auth", "connect", """{"authenticated":"true"}""")));
        // Without a tab the badge goes to settings; dot true sets the flag.
        Assert.Equal(new TabBadgeSet("settings", true), TabBadgeSet.From(Received("tab-badge", "set", """{"dot":true}""")));
        // A numeric tab is read as its text, and a missing dot means false.
        Assert.Equal(new TabBadgeSet("2", false), TabBadgeSet.From(Received("tab-badge", "set", """{"tab":2}""")));
    }

    [Fact]
    public void Each_parser_takes_only_its_own_component_and_event()
    {
        // Its data also holds a url, so a parser ignoring the component would still find something
        // to read.
        var copy = Received("clipboard", "copy", """{"text":"x","url":"https://ralviria.com/"}""");
        var wrongEvent = Received("clipboard", "paste");

        Assert.Null(NavButtonConnect.From(copy));
        Assert.Null(FormSubmitConnect.From(copy));
        Assert.Null(ShareSheetShare.From(copy));
        Assert.Null(LinkPreviewRequest.From(copy));
        Assert.Null(ChatJumpOpen.From(copy));
        Assert.Null(AuthConnect.From(copy));
        Assert.Null(TabBadgeSet.From(copy));
        // The clipboard parser refuses its own component under another event.
        Assert.Null(ClipboardCopy.From(wrongEvent));
        // Every name in the registered list passes IsRegistered, and an unlisted name does not.
        Assert.All(BridgeComponents.Registered, name => Assert.True(BridgeComponents.IsRegistered(name)));
        Assert.False(BridgeComponents.IsRegistered("review"));
    }

    [Fact]
    public void Only_a_well_formed_bridge_envelope_carries_a_message()
    {
        // The envelope is serialized as a JSON string, so it arrives doubly encoded; Parse still
        // reads the message inside.
        var doubled = JsonSerializer.Serialize("""{"type":"bridge","message":{"id":1,"component":"auth","event":"connect","data":[1]}}""");

        var message = WebMessageEnvelope.Parse(doubled)!.Bridge!;

        // A numeric id is read as its text, and data that is not an object is replaced by an
        // object.
        Assert.Equal(("1", "auth", JsonValueKind.Object), (message.Id, message.Component, message.Data.ValueKind));
        // Text that is not JSON, or a type that is not a string, gives no envelope at all.
        Assert.Null(WebMessageEnvelope.Parse("not json"));
        Assert.Null(WebMessageEnvelope.Parse("""{"type":3}"""));
        // A non-bridge type, a missing message or an empty component give an envelope without a
        // bridge message.
        Assert.Null(WebMessageEnvelope.Parse("""{"type":"visit","message":{"id":"1","component":"auth","event":"connect"}}""")!.Bridge);
        Assert.Null(WebMessageEnvelope.Parse("""{"type":"bridge"}""")!.Bridge);
        Assert.Null(WebMessageEnvelope.Parse("""{"type":"bridge","message":{"id":"1","component":"","event":"connect"}}""")!.Bridge);
        // A message without an id is refused.
        Assert.Null(BridgeMessage.Parse("""{"component":"auth","event":"connect"}"""));
    }

    [Fact]
    public void Message_data_reads_strings_numbers_and_flags_strictly()
    {
        // count is an integer, big exceeds Int32, half is fractional, on is a string, and the
        // metadata url is relative.
        var message = Received("tab-badge", "set", """{"count":42,"big":3000000000,"half":1.5,"on":"true","url":"x","metadata":{"url":"relative"}}""");

        // String reads a number as its text; Int accepts only a whole number within Int32; Bool
        // refuses the string "true".
        Assert.Equal(("42", 42, null, null, null), (message.String("count"), message.Int("count"), message.Int("big"), message.Int("half"), message.Bool("on")));
        Assert.Null(message.MetadataUrl);
    }

    [Fact]
    public void A_reply_is_handed_to_the_page_receiver_behind_a_guard()
    {
        var script = BridgeScript.Receive(Received("clipboard", "copy").Reply());

        // Each && checks the next object exists before receive is called, so a page without the
        // receiver gets no call and no error.
        Assert.Equal("""window.HotwireNative && window.HotwireNative.web && window.HotwireNative.web.receive({"id":"7","component":"clipboard","event":"copy","data":{}});""", script);
    }
}
