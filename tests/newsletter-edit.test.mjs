// Newsletter in-place editing through the page, each change read back from the host's page store.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync } from 'node:fs';
import { join } from 'node:path';
import { openAdmin, until } from './helpers/host.mjs';

let host, page, errors, close;
const stored = () => readFileSync(join(host.dataDir, 'pages', 'newsletter-tab.html'), 'utf8');
const heads = () => (stored().match(/<h[26][^>]*>[^<]*/g) || []).map((h) => h.replace(/<[^>]*>/, ''));
const finish = () => page.click('div.NsbEditGlass', { position: { x: 5, y: 5 } });
async function menu(loc, item) { // right-click loc, choose item; gives the menu's items
  await loc.hover();
  await loc.click({ button: 'right' });
  const all = await page.locator('div.MiMenuItem').allTextContents();
  await page.locator('div.MiMenuItem', { hasText: item }).click();
  return all;
}

before(async () => {
  ({ host, page, errors, close } = await openAdmin());
  await page.waitForSelector('#News h2.Minion');
});
after(() => close?.());

test('hover outlines a heading, a click edits it as rich text, finishing saves it; h4.Date is today', async () => {
  const today = new Date().toLocaleDateString('en-US', { weekday: 'long', year: 'numeric', month: 'long', day: 'numeric' });
  assert.equal(await page.textContent('#News h4.Date'), today);
  const h2 = page.locator('#News h2', { hasText: 'Spring Games' });
  await h2.hover();
  const [c, b] = [await page.locator('div.MiCursor').boundingBox(), await h2.boundingBox()];
  assert.ok(Math.abs(c.x + 2 - b.x) < 1 && Math.abs(c.y + 2 - b.y) < 1 && c.width >= b.width, 'cursor outline on the h2');
  await h2.click();
  assert.equal(await h2.getAttribute('contenteditable'), 'true');
  await page.keyboard.type(' Now');
  await page.keyboard.press('Control+i');
  await page.keyboard.type('!');
  await finish();
  await until(() => stored().includes('>Spring Games Begin Now<i>!</i></h2>'));
  assert.ok(stored().includes(`>${today}</h4>`));
  assert.deepEqual(errors, []);
});

test('right-click: add above and add below put a new article pair in place, delete asks first', async () => {
  assert.deepEqual(await menu(page.locator('#News h2', { hasText: 'Volunteers' }), 'add below'), ['add above', 'add below', 'delete']);
  await until(() => /afternoon\.<\/h6><h2 class="Minion">~new article~<\/h2><h6 class="Minion">e<br>plurbius<br>unum<\/h6>\s*<p/.test(stored()));
  await menu(page.locator('#News h6', { hasText: 'Every Saturday' }), 'add above');
  await until(() => heads().slice(2, 5).join('|') === '~new article~|e|Kid Play Love Saturdays');

  // delete from the new h6 (its h2 goes with it): Cancel keeps both, OK removes the pair
  const newH6 = page.locator('td.right h6', { hasText: 'plurbius' });
  await menu(newH6, 'delete');
  assert.equal(await page.textContent('div.PnxPop div.NsbPopMsg'), 'Delete for sure?OKCancel');
  assert.ok(await page.locator('div.MiCursor').isVisible(), 'the article stays outlined while asked');
  await page.click('div.PnxPop button.PopCancel');
  assert.equal(await page.locator('td.right h2', { hasText: '~new article~' }).count(), 1);
  await menu(newH6, 'delete');
  await page.click('div.PnxPop button.PopOk');
  await until(() => heads().filter((h) => h === '~new article~').length === 1);
  assert.deepEqual(heads().slice(2, 5), ['~new article~', 'e', 'Kid Play Love Saturdays']);
});

test('links: a plain click is cancelled, a shift-click opens the link in a new window', async () => {
  const a = page.locator('#News a');
  await a.click();
  assert.match(page.url(), /page=teltetix$/);
  assert.equal(await page.locator('[contenteditable]').count(), 0);
  const [popup, req] = await Promise.all([page.waitForEvent('popup'),
    page.context().waitForEvent('request', (r) => r.isNavigationRequest()), a.click({ modifiers: ['Shift'] })]);
  assert.equal(req.url(), new URL('/about/', page.url()).href);
  await popup.close();
});

test('a floated image with a top margin and a border loses the border with a message; float margins', async () => {
  await page.evaluate(() => jQuery('#News h6:contains(Every Saturday) img')
    .attr('style', 'float:left;margin:8px 4px 0 6px;padding-left:5px;border:3px solid red;width:100px;height:100px')
    .after('<img src="/wp-content/plugins/pnx-homepage/images/money.png" style="float:right;margin:0 7px 0 16px;border:2px solid blue;width:20px;height:20px">'));
  await page.locator('#News h6', { hasText: 'Every Saturday' }).click({ position: { x: 150, y: 5 } });
  await page.keyboard.type('?');
  await finish();
  await until(() => stored().includes('snack.?'));
  assert.match(await page.textContent('div.PnxPop div.NsbPopMsg'), /cannot have both a border and vertical space\.The border has been removed\./);
  const [left, right] = stored().match(/<img[^>]*>/g).map((s) => s.match(/style="([^"]*)"/)[1]);
  assert.match(left, /margin: 8px 10px 0px 0px/);
  assert.match(left, /padding-left: 0px/);
  assert.doesNotMatch(left, /border-(width|style)|solid/);
  assert.match(right, /margin: 0px 0px 0px 16px/);
  assert.match(right, /border: 2px solid blue/);
  assert.match(stored(), /src="http:\/\/127\.0\.0\.1:\d+\/wp-content\/plugins\/pnx-homepage\/images\/money\.png"/);
});
