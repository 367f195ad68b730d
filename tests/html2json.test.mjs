// WelteTix.Html2Json, called in the admin page through the compiled script.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { openAdmin } from './helpers/host.mjs';

let page, close;
before(async () => {
  ({ page, close } = await openAdmin());
  await page.waitForSelector('#TelteTixTabs');
});
after(() => close?.());

test('Parse gives an item per heading, paragraph and image, a border item only for a visible border', async () => {
  const r = await page.evaluate(() => {
    const w = jQuery('<div style="position:absolute;top:300px;left:100px;width:400px;padding:10px;font:16px/20px Arial">' +
      '<h2 style="margin:0;font:italic bold 20px/24px Georgia;color:#336699">Title</h2>' +
      '<p style="margin:6px 0 0 20px;border:2px dashed red;color:rgb(10,20,30)">Hello <b>bold</b></p>' +
      '<p style="margin:0;border-width:3px">no visible border</p>' +
      '<img src="/wp-content/plugins/pnx-homepage/images/PnxLogo75.png" style="display:block;width:50px;height:40px">' +
      '</div>').appendTo(document.body);
    const h = new WelteTix.Html2Json().Parse(w);
    const imgOnly = new WelteTix.Html2Json().Parse(w, (c) => { c.Selects = 'img'; }).Slide.items.length;
    w.remove();
    return { json: h.AsJson, items: h.AsJsonItems, imgOnly };
  });
  const items = JSON.parse(r.json).items;
  const pick = (it, keys) => Object.fromEntries(keys.map((k) => [k, it[k]]));
  assert.deepEqual(items.map((it) => [it.type, it.top, it.left, it.width, it.height]), [
    ['h2', 10, 10, 400, 24], ['p', 40, 30, 376, 20], ['p', 40, 30, 376, 20], ['p', 64, 10, 400, 20], ['img', 84, 10, 50, 40]]);
  assert.deepEqual(pick(items[0], ['fontColor', 'fontFamily', 'fontSize', 'fontStyle', 'fontWeight', 'nodes', 'content']),
    { fontColor: '0x336699', fontFamily: 'Georgia', fontSize: 20, fontStyle: 'italic', fontWeight: '700', nodes: 1, content: '(3,,0:0:x)[Title]' });
  assert.equal(items[1].fontColor, '0x0A141E');
  assert.match(items[1].content, /^\(3,,0:0:x\)\[Hello \]\(1,B,3\d\d:[\d.]+:\d+x\d+\)\[bold\]$/);
  assert.deepEqual(pick(items[2], ['borderStyle', 'borderWidth', 'content']), { borderStyle: 'dashed', borderWidth: 2, content: null });
  assert.equal(items[3].borderStyle, undefined);
  assert.equal(items[4].content, '/wp-content/plugins/pnx-homepage/images/PnxLogo75.png');
  assert.equal(r.items, items.map((it) => JSON.stringify(it, null, 4)).join(''));
  assert.equal(r.imgOnly, 1);
});
